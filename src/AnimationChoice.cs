/*
 * Describes one selectable animation, built either from a name and state number or from an XML
 * node's attributes.
 */
using UnityEngine;
using System.Xml;

[System.Serializable]
public class AnimationChoice
	{
	public string animationName;
	public int mecanimStateNumber;
	public eMovementMode movementMode;
	public bool isLooping;
	public AnimationChoice( string name, int mecNum )
		{
		animationName = name;
		mecanimStateNumber = mecNum;
		}

	public AnimationChoice( XmlNode N )
		{
		animationName = XMLHelpers.getStringValueOrFail( N, "name" );
		mecanimStateNumber = XMLHelpers.getIntValueOrFail( N, "state_num" );
		isLooping = XMLHelpers.getBoolFlag( N, "loop", false );
		// Only a true crouched flag sets the mode; otherwise it keeps the enum's default.
		if ( XMLHelpers.getBoolFlag(N, "crouched", false ) ) movementMode = eMovementMode.eMovementMode_Crouched;
		}
	}
