using UnityEngine;

public class ScreenShotScript : MonoBehaviour {

    // Use this for initialization
    void Start() {
	
	}
	
	// Update is called once per frame
	void Update() {
        if ( Input.GetKeyDown( KeyCode.Print ) ) {
            TheDeadLinger.tdl.TakeScreenShot();
        }
	}
}
