/*
 * Drives the local player's flashlight each frame: a key toggles it, charge drains while on and
 * refills while off or recharging, and the charge sets light intensity and the player's battery
 * reading. Awake keeps the latest instance in Singelton.
 */
using UnityEngine;

public class FlashlightScript : MonoBehaviour {

    public static FlashlightScript Singelton = null;

    public bool isRecharging;
    public bool isOn;
    public float power;
    public float timeOfLastFlickerSfx;
    public float chargeZeroToOneHundred = 100;

    void Awake() {
        Singelton = this;
    }

    // Use this for initialization
    void Start() {
    }
	
	// Update is called once per frame
	void Update() {
        if (LocalPlayerManager.p.tdlPlayer == null) return;

        // After a full drain the toggle key is ignored until charge passes 12.5; refilling from 0
        // at 100/60 per second takes 7.5 seconds.
        if (!isRecharging || chargeZeroToOneHundred > 12.5f) {
            if (cInput.GetKeyDown("Flashlight")) {
                isOn = !isOn;
                isRecharging = false;
                if (isOn) {
                    SfxScripts.PlaySfx("flashlight1_on", LocalPlayerManager.p.tdlPlayer.wp,true);
                } else {
                    SfxScripts.PlaySfx("flashlight1_off", LocalPlayerManager.p.tdlPlayer.wp,true);
                }
            }                
        }

        // An off or recharging light refills to 100 in one minute, and reaching 100 clears
        // isRecharging.
        if (isRecharging || !isOn) {
            isOn = false;
            power = 0;
            chargeZeroToOneHundred += Time.deltaTime * 100 / 60;  // be 100 after a minute
            if ( chargeZeroToOneHundred > 100 ) {
                chargeZeroToOneHundred = 100;
                isRecharging = false;
            }
        }

        if (isOn) {
            chargeZeroToOneHundred -= Time.deltaTime * 100 / 300; // be 0 after 5 minutes
            if ( chargeZeroToOneHundred < 0 ) {
                chargeZeroToOneHundred = 0;
                isRecharging = true;
                isOn = false;
            } else if ( chargeZeroToOneHundred < 5 ) {
                // The flicker sound repeats at most every 4.1 seconds; the second test also fires
                // if the stored time is over 10 seconds ahead of the clock.
                if (Time.time - timeOfLastFlickerSfx > 4.1f || timeOfLastFlickerSfx > Time.time + 10 ) {
                    SfxScripts.PlaySfx("flashlight_flicker");
                    timeOfLastFlickerSfx = Time.time;
                }

                // Power changes only when percent(18) is true and otherwise keeps its last value;
                // the inner argument rises as charge falls, e.g. 40 at charge 3, and below 1 the
                // dim range always wins.
                if ( RandomGenerator.Singleton.percent( 18 ) ) {                // flickery.
                    if (RandomGenerator.Singleton.percent( 20 * (5-chargeZeroToOneHundred) ) || chargeZeroToOneHundred<1) {
                        power = RandomGenerator.Singleton.nextFloatInRange(0.3f,0.5f);
                    } else {
                        power = RandomGenerator.Singleton.nextFloatInRange( 0.8f, 0.9f );
                    }
                }
            } else {
                power = 1.0f;
            }
        }
        if ( this.light != null ) {
            this.light.intensity = power;
        }

        LocalPlayerManager.p.tdlPlayer.batteryZeroToOne = chargeZeroToOneHundred * 0.01f;
    }
}
