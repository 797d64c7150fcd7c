/*
 * Nudges doors and pushes loose rigidbodies when the character controller collides.
 */
using UnityEngine;

public class TDLCollisionHandler : MonoBehaviour {

	// Use this for initialization
	void Start () {

	}
	
    void OnControllerColliderHit(ControllerColliderHit hit) {
        float pushPower = 2.0f;
        Rigidbody body = hit.collider.attachedRigidbody;
        DoorCollisionHandler dch = hit.collider.gameObject.GetComponent<DoorCollisionHandler>( );
        if ( dch != null ) {
            // Damage 0 with mass 1 leaves a latched door unharmed and swings an unlatched one
            // away.
            dch.takeImpact( hit.point, hit.moveDirection, 1, 0 );
        }
        if ( body == null || body.isKinematic ) { return; } // no rigidbody
        // Hits moving downward steeper than -0.3 in y do not push; otherwise velocity is the flat
        // direction times 2.
        if ( hit.moveDirection.y < -0.3F ) { return; }
        float forwardPower = pushPower;
        Vector3 v = new Vector3( hit.moveDirection.x, 0, hit.moveDirection.z );
        body.velocity = v * forwardPower;

    }
}
