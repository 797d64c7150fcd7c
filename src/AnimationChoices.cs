using UnityEngine;
using System.Collections.Generic;
using System.Xml;

[System.Serializable]
public class AnimationChoices 
	{
	public string animationKey;
	public float priority;
	public bool isUpperBody;
	public bool byInstance = true;	// by the entity instance, or by the entity category
	
	public List< AnimationChoice > choices = new List<AnimationChoice>();

	public AnimationChoices()
		{
		animationKey = "none";
		priority = -1f;
		}

	public AnimationChoices( XmlNode N )
		{
		animationKey = XMLHelpers.getStringValueOrFail( N, "key" );
		// A missing prio keeps the field's current value, which is 0 here because only the
		// parameterless constructor sets -1.
		priority = XMLHelpers.getFloatValue( N, "prio", priority );
		isUpperBody = XMLHelpers.getBoolFlag( N, "is_upper_body", false );
		// A missing "by" counts as instance; any other value, such as "entity", means by category.
		byInstance = XMLHelpers.getStringValue( N, "by", "instance" ) == "instance";

		foreach ( XmlNode childXML in N.ChildNodes )
			{
			// Only <animation> children become choices; other elements and text nodes are ignored.
			if ( childXML.Name == "animation" )
				{
				AnimationChoice ac = new AnimationChoice( childXML );
				choices.Add( ac );
				}
			}
		}

	public AnimationChoice getRandomChoice()
		{
		// An empty set yields a fresh idle choice with state 1 instead of failing.
		if ( choices.Count == 0 ) return new AnimationChoice( "idle", 1 );
		return choices[ RandomGenerator.Singleton.nextInRange( 0, choices.Count ) ];
		}
		
	public AnimationChoice getRandomChoice( int choiceSeed )
		{
		if ( choices.Count == 0 ) return new AnimationChoice( "idle", 1 );
		// Same seed always picks the same choice: seed 7 with 5 choices gives index 2. The seed
		// must be non-negative.
		return choices[ choiceSeed % choices.Count ];
		}
	}

/* E X A M P L E   X M L

	<animation_choices key="activity_while_waiting" prio="5.0" is_upper_body="false">
		<animation name="crouch_idle" state_num="0" loop="false" />
		<animation name="crouch_idle2" state_num="1" loop="false" />
		<animation name="crouch_scan" state_num="2" loop="false" />
		<animation name="idle_2" state_num="3" loop="false" />
		<animation name="circle_mlt" state_num="4" loop="false" />
	</animation_choices>

	OR

	<animation_choices key="activity_while_waiting" by="entity">
		<animation name="crouch_idle" state_num="0" loop="false" crouched="true" />
		<animation name="harp" state_num="1" loop="false" />
		<animation name="saxophone" state_num="2" loop="false" />
	</animation_choices>
	
	...note that the "by" attribute indicates that these choices are not attached to an actor instance, but to a category of entity...

*/
