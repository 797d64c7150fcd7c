// Stands in for the third-party weather system (UniStorm, C# version, as the game customised it),
// written from the game's callers: the static Instance, the forecast as the game's eWeatherStyle,
// and a day/night clock. Nothing is drawn.
using System;
using UnityEngine;

public class UniStormWeatherSystem_C : MonoBehaviour
{
	public static UniStormWeatherSystem_C Instance;

	public eWeatherStyle weatherForecaster = eWeatherStyle.eWeatherStyle_MostlyClear1;
	/// <summary>While set, the clock stands still.</summary>
	public bool staticWeather;
	/// <summary>Seconds of game time from 6:00 to 18:00 (the console's timerate sets it).</summary>
	public float dayLength = 2400f;
	/// <summary>Seconds of game time from 18:00 to 6:00.</summary>
	public float nightLength = 1500f;
	/// <summary>The clock as a fraction of the day (0 midnight, 0.5 noon); the server sends it to clients.</summary>
	public float startTime = 0.375f;
	/// <summary>The clock in hours, 0..24, from startTime.</summary>
	public float timeOfDay;
	public GlobalFog fogScript;
	public GameObject cameraThing;

	void Awake()
	{
		Instance = this;
		timeOfDay = startTime * 24f;
	}

	void Update()
	{
		if (!staticWeather) {
			bool isDay = timeOfDay >= 6f && timeOfDay < 18f;
			// Half a day passes in dayLength by day and in nightLength by night.
			startTime += Time.deltaTime / (2f * (isDay ? dayLength : nightLength));
			startTime -= Mathf.Floor(startTime);
		}
		timeOfDay = startTime * 24f;
	}
}
