// Stands in for the sun shafts image effect of Unity's standard assets: a plain component holding
// the fields ShaftCopier copies. Nothing is drawn.
using UnityEngine;

public class SunShafts : MonoBehaviour
{
	public Color sunColor = Color.white;
	public float sunShaftIntensity = 1f;
}
