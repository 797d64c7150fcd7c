// Stands in for the animated GIF player of the zneGIF asset (src/zneGIF is part of the same asset):
// a plain component. The main menu calls GifComponent_Update each frame to advance the background
// animation; no GIF is decoded here, so there is no frame to advance.
using UnityEngine;

public class zneGifMovie : MonoBehaviour
{
	public void GifComponent_Update()
	{
	}
}
