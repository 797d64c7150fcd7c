// Stands in for the third-party audio toolkit (AudioController and AudioObject), written from the
// game's callers (SfxScripts.cs, TDLPlayer.cs, AudioOptionsMenu.cs). There is no sound device:
// nothing is heard. The known audio ids come from data/audio_ids.txt under Application.dataPath,
// one id a line, optionally followed by a tab or space and the clip length in seconds (1 s when
// left out). A played clip counts as playing for its length of game time or until it is stopped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class AudioObject
{
	public string audioID;
	public Transform parent;
	float endTime;

	public AudioObject(string audioID, float length, Transform parent)
	{
		this.audioID = audioID;
		this.parent = parent;
		endTime = Time.time + length;
	}

	public bool IsPlaying()
	{
		return Time.time < endTime;
	}

	/// <summary>Stops the clip once the fade-out has run.</summary>
	public void Stop(float fadeOutLength)
	{
		endTime = Math.Min(endTime, Time.time + fadeOutLength);
	}
}

public class AudioController
{
	const float DEFAULT_CLIP_LENGTH = 1f;

	static Dictionary<string, float> clipLengths;
	static List<AudioObject> playing = new List<AudioObject>();
	static AudioObject music;
	static float globalVolume = 1f;
	static float lastCallTime;

	static Dictionary<string, float> clips
	{
		get
		{
			if (clipLengths == null) {
				load();
			}
			return clipLengths;
		}
	}

	static void load()
	{
		clipLengths = new Dictionary<string, float>();
		string fileName = Path.Combine(Path.Combine(Application.dataPath, "data"), "audio_ids.txt");
		if (!File.Exists(fileName)) {
			Debug.LogWarning("AudioController: no audio id list at " + fileName);
			return;
		}
		foreach (string line in File.ReadAllLines(fileName)) {
			string[] parts = line.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) {
				continue;
			}
			float length = DEFAULT_CLIP_LENGTH;
			if (parts.Length > 1) {
				length = float.Parse(parts[1], CultureInfo.InvariantCulture);
			}
			clipLengths[parts[0]] = length;
		}
	}

	// Game time starts again when the host builds a new scene in the same process (the tests'
	// restarts): the clips of the earlier scene are over then, not playing on by their old end
	// times.
	static void forgetEarlierScene()
	{
		if (Time.time < lastCallTime) {
			playing.Clear();
			music = null;
		}
		lastCallTime = Time.time;
	}

	public static bool IsValidAudioID(string audioID)
	{
		return clips.ContainsKey(audioID);
	}

	public static AudioObject Play(string audioID)
	{
		return Play(audioID, null);
	}

	/// <summary>Null for an unknown id.</summary>
	public static AudioObject Play(string audioID, Transform parentObj)
	{
		float length;
		if (!clips.TryGetValue(audioID, out length)) {
			return null;
		}
		forgetEarlierScene();
		playing.RemoveAll(o => !o.IsPlaying());
		AudioObject ao = new AudioObject(audioID, length, parentObj);
		playing.Add(ao);
		return ao;
	}

	public static bool IsPlaying(string audioID)
	{
		forgetEarlierScene();
		foreach (AudioObject o in playing) {
			if (o.audioID == audioID && o.IsPlaying()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>Stops the current music track and starts this one; null for an unknown id.</summary>
	public static AudioObject PlayMusic(string audioID)
	{
		if (!IsValidAudioID(audioID)) {
			return null;
		}
		StopMusic();
		music = Play(audioID);
		return music;
	}

	/// <summary>True when a music track was playing.</summary>
	public static bool StopMusic()
	{
		forgetEarlierScene();
		if (music == null || !music.IsPlaying()) {
			music = null;
			return false;
		}
		music.Stop(0f);
		music = null;
		return true;
	}

	public static void SetGlobalVolume(float volume)
	{
		globalVolume = volume;
	}
}
