/*
 * Each physics step, moves a remote player proxy by its given velocity and rotation through its
 * CharacterController. While falling, it lifts the proxy 2 units above terrain that has risen more
 * than 2 units above it.
 */
using UnityEngine;

public class NetPlayerProxyScript : MonoBehaviour {

	public Vector3 velocity;
	public Quaternion rot;
	public CharacterController cc;

	public float MaxDegreesPerSec = 180;

	void FixedUpdate()
	{
		if(cc)
		{
			//and test for terrainy falling through the world.
			if(cc.velocity.y < -1)
			{
				Vector3 wrp = transform.position;
				WorldPosition wp = WorldPosition.clientToWorld(wrp);
				float alt = Scenario.Singleton.altitudeAt(wp);
				if(alt > wp.y+2)
				{
					transform.position = new Vector3(wrp.x, alt+2, wrp.z);
				}
			}


			transform.rotation = rot;
			cc.Move(velocity*Time.fixedDeltaTime);

		}
	}

}
