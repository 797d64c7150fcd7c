using UnityEngine;

/// <summary>
/// The radial blur on the player camera. Nothing is drawn here: the component keeps the state the
/// effect is driven by, the sickness from lost health and the dizzy spells of the infection.
/// </summary>
public class TDLRadialBlur : MonoBehaviour
{
	// 0 at full health, 1 at none.
	public static float sickLevel = 0.0f;
	// Game time at which the current dizzy spell ends.
	public static float dizzySpellEndTime = 0.0f;

	public float maxBlurStrength = 0.5f;
	public float dizzyBlurStrength = 0.8f;

	public static void SetSickLevel(float level)
	{
		sickLevel = Mathf.Clamp01(level);
	}

	/// <summary>
	/// A shorter spell does not cut a running one short.
	/// </summary>
	public static void StartDizzySpell(float seconds)
	{
		dizzySpellEndTime = Mathf.Max(dizzySpellEndTime, Time.time + seconds);
	}

	public static bool isDizzy
	{
		get { return Time.time < dizzySpellEndTime; }
	}

	/// <summary>
	/// How strongly the effect blurs this frame: the sickness share, or the dizzy strength during a
	/// spell if that is more.
	/// </summary>
	public float blurStrength
	{
		get
		{
			float s = sickLevel * maxBlurStrength;
			if (isDizzy)
				s = Mathf.Max(s, dizzyBlurStrength);
			return s;
		}
	}
}
