using UnityEngine;

public class TDLCarryObjectSpringScript : MonoBehaviour {
	
	public static TDLCarryObjectSpringScript Instance = null;
	//use the spring joint compoennt on the same object to do
	//the spring part of the spring.
	private	SpringJoint springJoint;
	
	//the object we were carrying
	private GameObject carryObject;
	//turn off drag while carrying.
	private float carryObjectOldDrag =0;
	private float carryObjectOldAngularDrag = 0;
	
	
	void Awake () 
	{
		Instance = this;
	}
	void Start () 
	{
		//get the attached spring joint.
		springJoint = GetComponent<SpringJoint>();
	}
	
	void FixedUpdate () 
	{
		
		if(!carryObject || LocalPlayerManager.p.tdlPlayer == null || LocalPlayerManager.p.tdlPlayer.carryObject == null)
			return;
		
		Moveable m = LocalPlayerManager.p.tdlPlayer.carryObject;
		
		if( m.isInPositionToBeNailed(LocalPlayerManager.p.tdlPlayer.avatar.transform.forward, 0.1f))
		{
			//flag, critera met to nail now
		}
		
		float springDistSq = (transform.position - carryObject.transform.position).sqrMagnitude;
		
		
		// 4 is squared, so a spring stretched past 2 m drops the object.
		if(springDistSq > 4)
		{
			_endCarry();
			DebugConsole.LogTemporary("Carry spring overstretched, "+Mathf.Sqrt(springDistSq)+" meters (limit is 2 meters).");
			return;
		}
		
		
		
		
		if((cInput.GetKey("Rotate Held") || cInput.GetKey("Aim")) )
		{
			if(LocalPlayerManager.p.tdlPlayer.isCarrying)
			{
				// The mouse spins the held object through angular velocity, rotated into the
				// avatar's frame below.
				float xx = -cInput.GetAxisRaw("Mouse X") * TDLMouseLook.Instance.sensitivityX;
				float yy = cInput.GetAxisRaw("Mouse Y") * TDLMouseLook.Instance.sensitivityY;
				
				
				Vector3 angularOffset = new Vector3(yy, xx, 0);
				//we also need the rotation of the avatar transformed.
				//does q * v * q^-1
				angularOffset = LocalPlayerManager.p.avatar.transform.rotation * angularOffset;
				carryObject.rigidbody.angularVelocity = angularOffset;
			}
		}
		
		
		
		
		
	}
	
	
	
	//given a world object, this will *try* to begin a spring joint - the object is allowed to break the spring joint.
	//
	public  static void BeginCarry(GameObject target)
	{
		Instance._BeginCarry(target);
	}
	void _BeginCarry(GameObject target)
	{
		//if it's a free floating spring lets give it some physical values.
		if(!springJoint)
		{
			// These defaults apply only when no SpringJoint exists. An existing joint keeps its
			// inspector values. A break force of 40 lets a hard pull snap the joint and end the
			// carry through OnJointBreak.
			springJoint = gameObject.AddComponent<SpringJoint>();
			springJoint.breakForce = 40;
			springJoint.breakTorque = 1000000;
			springJoint.damper = 0.2f;
			springJoint.maxDistance = 0.04f;
			springJoint.minDistance = 0;
			springJoint.spring = 200;
		}
		//there is a spring and it's connected to something
		endCarry();

		//move our attached carry object to where we are and attach it.
		carryObject = target;
		// Move the target onto the anchor so the joint starts near rest.
		carryObject.transform.position = transform.position;

		springJoint.connectedBody = target.GetComponent<Rigidbody>();
		
		
		// _endCarry restores these saved values.
		carryObjectOldDrag = carryObject.rigidbody.drag;
		carryObjectOldAngularDrag = carryObject.rigidbody.angularDrag;
		
		
		// High drag and no gravity keep the object hanging at the spring point.
		carryObject.rigidbody.drag = 15;
		carryObject.rigidbody.angularDrag = 20;
		carryObject.rigidbody.useGravity = false;
		
	}
	
	
	//key release
	public static void endCarry()
	{
		Instance._endCarry();
	}
	void _endCarry()
	{
		if(springJoint)
		{
			//the other possibility is that we've already removed the spring and it's got no connection. In that case we can safely do nothing.
			if(springJoint.connectedBody == null)
				return;
			
			//drop the carry object when releasing the hotkey.
			springJoint.connectedBody = null;
		}
		
		
		carryObject.rigidbody.drag = carryObjectOldDrag;
		carryObject.rigidbody.angularDrag = carryObjectOldAngularDrag;
		
		carryObject.rigidbody.useGravity = true;
		
		carryObject = null;
		LocalPlayerManager.p.tdlPlayer.carryObject = null;
		
	}
	
	
	void OnJointBreak(float breakForce) 
	{
		// Restore the object's physics as on a normal release.
		DebugConsole.LogTemporary("A joint has just been broken!, force: " + breakForce);
		_endCarry();
	}
}
