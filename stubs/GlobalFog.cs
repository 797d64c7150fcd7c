// Stands in for the global fog image effect of Unity's standard assets, reached through the weather
// system's fogScript: a plain component holding the fog colour LocalPlayerManager reads.
using UnityEngine;

public class GlobalFog : MonoBehaviour
{
	public Color globalFogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
}
