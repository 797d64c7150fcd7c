/*
 * Mirrors the weather system camera's sun shafts onto this object's own each frame, copying sun
 * colour and intensity; Update does nothing if either component was not found in Start.
 */
using UnityEngine;

public class ShaftCopier : MonoBehaviour {

    private SunShafts unistormSunShafts;
    private SunShafts mySunShafts;

    // Use this for initialization
    void Start () {
        this.unistormSunShafts = UniStormWeatherSystem_C.Instance.cameraThing.camera.GetComponent<SunShafts>( );
        this.mySunShafts = this.GetComponent<SunShafts>( );
    }
	
	// Update is called once per frame
	void Update () {
        if ( this.mySunShafts != null && this.unistormSunShafts != null ) {
            this.mySunShafts.sunColor = this.unistormSunShafts.sunColor;
            this.mySunShafts.sunShaftIntensity = this.unistormSunShafts.sunShaftIntensity;
        }
    }
}
