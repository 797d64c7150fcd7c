using UnityEngine;


// this script can be used to increase load times by forcing a load of an object before you need it.
public class ForceLoadOfAssetsDeleterScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Destroys its own object as soon as it starts, so the object only needs to exist long
        // enough to be loaded.
        GameObject.Destroy(this.gameObject);
        this.enabled = false;
        return;
	}
	
}
