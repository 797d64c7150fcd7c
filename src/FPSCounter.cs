/*
 * Tracks an averaged frame rate as a coroutine: each frame adds a time-scaled frames-per-second
 * sample, and every updateInterval seconds the mean of those samples is published in current and
 * the totals reset.
 */
using UnityEngine;
using System.Collections;

public class FPSCounter {
	public float current;

	private float accum;
	private float timeleft;
	private int frames = 0;
	private float delta;
	public float updateInterval = 0.5f;
	
	public FPSCounter() {
		this.timeleft = updateInterval;
	}
	
	public IEnumerator Update() {
		// Skip the first frame before measuring.
		yield return null; 
		
		while (true) {
			this.delta = Time.deltaTime;
			this.timeleft -= this.delta;
			// Each sample is timeScale divided by frame time, so a 0.02 s frame at scale 1 adds
			// 50; ten such frames average to 50.
			this.accum += Time.timeScale/this.delta;
			++this.frames;	

			if (this.timeleft <= 0.0f) {
				this.current = accum/frames;
				this.timeleft = updateInterval;
                this.accum = 0.0f;
                this.frames = 0;
            }
			
			yield return null;
		}
	}
}
