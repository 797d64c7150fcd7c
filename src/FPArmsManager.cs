/*
 * Attaches a copy of the equipped right-hand weapon's prefab to a hand bone and keeps that copy's
 * local pose in line with an editable offset. Awake publishes the instance and resolves the bone,
 * and Start snapshots the offset. Update then compares the offset with that snapshot each frame
 * and reapplies it only when it differs. Equipping replaces any existing copy, and unequipping
 * destroys it; both do nothing when no bone can be found.
 */
using UnityEngine;
using System;

public class FPArmsManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the static initiateAttack and initiateHammer calls go through it, so they need
	/// a live instance.
	/// </summary>
	public static FPArmsManager Instance = null;


	//this is a reference to the bone to attach the weapon to.
	public GameObject rightHandBone;
	
	
	[Serializable]
	public class WeaponOrientation
	{
		public Vector3 position;
		public Vector3 rotation;
		/// <summary>
		/// Vector3 is a struct, so the snapshot gets its own values and later edits to the source
		/// don't leak into it.
		/// </summary>
		public void setFrom(WeaponOrientation other)
		{
			position = other.position;
			rotation = other.rotation;
		}
		public bool equal(WeaponOrientation other)
		{
			// Unity's Vector3 == compares within a small tolerance, so edits smaller than that are
			// not treated as a change.
			return position == other.position && rotation == other.rotation;
		}
	}
	public WeaponOrientation WeaponExtraOrientation;

	/// <summary>
	/// Last offset applied to the weapon copy; Update rewrites the transform only when
	/// WeaponExtraOrientation no longer matches it.
	/// </summary>
	private WeaponOrientation WeaponExtraOrientationPrev;


	public UnityEngine.Camera ArmsCamera;
	
	private float attackTimer;
	
	//the instantiated dup of the held gun
	[NonSerialized]
	public GameObject rightHandWeaponAvatar;

	
	void Awake()
	{

		Instance = this;

		verifyRightHandBone();
	}
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		WeaponExtraOrientationPrev = new WeaponOrientation();
		WeaponExtraOrientationPrev.setFrom(WeaponExtraOrientation);
	}
	     
	void Update()
	{
		if(ArmsCamera)
			ArmsCamera.enabled = !InGameHud.hideFPArms;
		if(rightHandWeaponAvatar != null && !WeaponExtraOrientation.equal(WeaponExtraOrientationPrev))
		{
			WeaponExtraOrientationPrev.setFrom(WeaponExtraOrientation);
			rightHandWeaponAvatar.transform.localPosition = WeaponExtraOrientation.position;
			rightHandWeaponAvatar.transform.localRotation = Quaternion.Euler(WeaponExtraOrientation.rotation);
		}
	}


	/// <summary>
	/// Uses the assigned bone or else a child named grip_R; returns false so equip and unequip skip
	/// their work.
	/// </summary>
	bool verifyRightHandBone()
	{
		//attempt automatic hand position lookup.
		if(!rightHandBone)
		{
			Transform t = transform.FindChild("grip_R");
			if(t)
			{
				rightHandBone = t.gameObject;
			}
			if(!rightHandBone)
			{
				DebugConsole.Log("No right hand bone? Maybe you need to drag grip_R to the Right Hand Bone slot?");
				return false;
			}
		}
		return true;
	}


	public void itemEquipped(eEquipmentSlotType slot, PlayerInventoryItem item)
	{
		if(slot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT)
		{
			if(verifyRightHandBone())
			{

				if(rightHandWeaponAvatar)
				{
					// Removes the previous copy so only one weapon hangs from the hand.
					Destroy(rightHandWeaponAvatar);
				}
				//instantiate the rightHandWeaponAvatar from the held item
				rightHandWeaponAvatar = Instantiate(item.entity.prefab) as GameObject;
				// Parenting first makes the offset below local to the bone.
				rightHandWeaponAvatar.transform.parent = rightHandBone.transform;
				rightHandWeaponAvatar.transform.localPosition = WeaponExtraOrientation.position;
				rightHandWeaponAvatar.transform.localRotation = Quaternion.Euler(WeaponExtraOrientation.rotation);


				//disable it's physical properties
				if(rightHandWeaponAvatar.rigidbody)
				{
					// Kinematic and collider-less, the copy follows the bone without pushing or
					// being pushed by physics.
					rightHandWeaponAvatar.rigidbody.isKinematic = true;
				}
				if(rightHandWeaponAvatar.collider)
				{
					rightHandWeaponAvatar.collider.enabled = false;
				}
				//set the layer to ArmsLayer
				rightHandWeaponAvatar.layer = LayerMask.NameToLayer("ArmsLayer");
				//set all child layers
				foreach (Transform trans in rightHandWeaponAvatar.transform) 
				{
					if(trans.gameObject)
					{
						trans.gameObject.layer = LayerMask.NameToLayer("ArmsLayer");
					}
				}

			}
		}
	}

	public void itemUnEquipped(eEquipmentSlotType slot, PlayerInventoryItem item)
	{
		if(slot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT)
		{
			if(verifyRightHandBone())
			{
				if(rightHandWeaponAvatar)
				{
					Destroy(rightHandWeaponAvatar);
					// Cleared so Update stops touching the destroyed copy.
					rightHandWeaponAvatar = null;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Initiates the attack. 
	/// </summary>
	public static void initiateAttack()
	{
		Instance.startAttack();
	}
	public static void initiateHammer()
	{
		Instance.startHammer();
	}
	
	public void startAttack()
	{
	}
	public void startHammer()
	{
	}

}
