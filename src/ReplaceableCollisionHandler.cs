/*
 * Gives a breakable object hit points and an optional shattered replacement: Start spawns the
 * replacement under the same parent and pose and shows either the whole or shattered form,
 * takeImpact spends hit points and at 0 tells other peers and calls doDestroy, which swaps the
 * forms and plays the shatter sound.
 */
using UnityEngine;

public class ReplaceableCollisionHandler : MonoBehaviour {

    [Tooltip( "Default 9, when it hits 0 the object is shattered." )]
    public float hitPoints = 9;
    public GameObject shatterTo;
    public string impactSfxName = "door_shatter";
    public string shatterSfxName = "door_shatter";

	// Use this for initialization
	void Start () {
        if ( shatterTo != null ) {
            // The field is overwritten with the spawned copy, so later calls act on that instance.
            this.shatterTo = Instantiate( this.shatterTo ) as GameObject;
            this.shatterTo.transform.parent = this.transform.parent;
            this.shatterTo.transform.position = this.transform.position;
            this.shatterTo.transform.rotation = this.transform.rotation;
            // A hit-point value of 0 or less set beforehand starts the object already broken.
            if ( this.hitPoints > 0 ) {
                if ( renderer != null ) renderer.enabled = true;
                if ( collider != null ) collider.enabled = true;
                this.shatterTo.SetActive( false );
            } else {
                if ( renderer != null ) renderer.enabled = false;
                if ( collider != null ) collider.enabled = false;
                this.shatterTo.SetActive( true );
            }
        }
    }
	
    public void takeImpact(float damage) {
        this.hitPoints -= damage;
        // With the default 9 and 4 damage per hit, points go 5, 1, then -3, breaking on the third
        // hit.
        if (this.hitPoints <= 0) {

            if (Network.isServer || Network.isClient) {
                eWindowBreakType breakType = eWindowBreakType.eWindowBreakType_Window;
                if (this.CompareTag( "WindowBlinds" )) {
                    breakType = eWindowBreakType.eWindowBreakType_Blind;
                }
                WindowBreakNetMsg msg = new WindowBreakNetMsg( WorldPosition.clientToWorld(this.transform.position), breakType);
                TheDeadLinger.sendRPC( RPCMode.Others, msg, "WindowBreakNetMsg" );
            }
            this.doDestroy();
            
        } else {
            SfxScripts.PlaySfx( this.impactSfxName );
        }
    }

    public void doDestroy() {
        this.hitPoints = 0;
        if ( renderer != null ) {
            renderer.enabled = false;
        }
        if ( collider != null ) {
            collider.enabled = false;
        }
        if ( this.shatterTo != null ) {
            this.shatterTo.SetActive( true );
        }
        SfxScripts.PlaySfx( this.shatterSfxName );
    }
}
