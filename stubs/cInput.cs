// Stands in for the third-party input manager (cInput and its GUI helper cGUI): named actions bound
// to one or two inputs by KeyCode name, axes made of two actions, rebinding by the next key pressed,
// and the bindings kept in PlayerPrefs. Written from the game's callers (KeyMapDefinitions.cs,
// KeyBindingMenu.cs and the scripts that poll actions).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cGUI
{
	public static GUISkin cSkin;
}

public static class cInput
{
	const string NONE = "None";
	const string PREFS_PREFIX = "cInput_";

	class Action
	{
		public string name;
		public string[] defaults = new string[2];
		public string[] inputs = new string[2];
	}

	class Axis
	{
		public string negative;
		public string positive;
	}

	static List<Action> actions = new List<Action>();
	static Dictionary<string, Action> actionsByName = new Dictionary<string, Action>();
	static List<string> axisNames = new List<string>();
	static Dictionary<string, Axis> axes = new Dictionary<string, Axis>();
	static HashSet<string> forbidden = new HashSet<string>();
	static HashSet<string> reportedUnknown = new HashSet<string>();

	// The action slot waiting for the next key (ChangeKey), or -1.
	static int changingIndex = -1;
	static int changingInput;
	static int lastCheckedFrame = -1;

	/// <summary>The number of actions (keys) defined with SetKey.</summary>
	public static int length
	{
		get { return actions.Count; }
	}

	/// <summary>A key the player may not bind (ChangeKey ignores it).</summary>
	public static void ForbidKey(string key)
	{
		forbidden.Add(key);
	}

	public static int SetKey(string description, string primary)
	{
		return SetKey(description, primary, NONE);
	}

	/// <summary>
	/// Defines the action with its default inputs. A binding the player saved earlier (PlayerPrefs)
	/// wins over the defaults. Returns the index of the action.
	/// </summary>
	public static int SetKey(string description, string primary, string secondary)
	{
		Action a;
		if (!actionsByName.TryGetValue(description, out a)) {
			a = new Action();
			a.name = description;
			actions.Add(a);
			actionsByName[description] = a;
		}
		a.defaults[0] = primary;
		a.defaults[1] = secondary;
		a.inputs[0] = primary;
		a.inputs[1] = secondary;
		string key = PREFS_PREFIX + description;
		if (PlayerPrefs.HasKey(key)) {
			string[] saved = PlayerPrefs.GetString(key).Split('|');
			if (saved.Length == 2) {
				a.inputs[0] = saved[0];
				a.inputs[1] = saved[1];
			}
		}
		return actions.IndexOf(a);
	}

	/// <summary>An axis running from the negative action (-1) to the positive one (+1).</summary>
	public static int SetAxis(string description, string negativeInput, string positiveInput)
	{
		Axis x = new Axis();
		x.negative = negativeInput;
		x.positive = positiveInput;
		if (!axes.ContainsKey(description)) {
			axisNames.Add(description);
		}
		axes[description] = x;
		return axisNames.IndexOf(description);
	}

	/// <summary>Every action back to its default inputs, saved.</summary>
	public static void ResetInputs()
	{
		changingIndex = -1;
		foreach (Action a in actions) {
			a.inputs[0] = a.defaults[0];
			a.inputs[1] = a.defaults[1];
			save(a);
		}
		PlayerPrefs.Save();
	}

	/// <summary>input 0: the action's name, 1: its primary input, 2: its secondary input.</summary>
	public static string GetText(int index, int input)
	{
		checkChangeKey();
		Action a = actions[index];
		if (input == 0) {
			return a.name;
		}
		if (index == changingIndex && input == changingInput) {
			return "...";
		}
		return a.inputs[input - 1];
	}

	/// <summary>
	/// Input 1 (primary) or 2 (secondary) of the action takes the next key or mouse button pressed
	/// that is not forbidden.
	/// </summary>
	public static void ChangeKey(int index, int input)
	{
		changingIndex = index;
		changingInput = input;
		// The key that started the change is not taken.
		lastCheckedFrame = Time.frameCount;
	}

	public static bool GetKey(string description)
	{
		return test(description, 0);
	}

	public static bool GetKeyDown(string description)
	{
		return test(description, 1);
	}

	public static bool GetKeyUp(string description)
	{
		return test(description, 2);
	}

	public static bool GetButton(string description)
	{
		return test(description, 0);
	}

	public static bool GetButtonDown(string description)
	{
		return test(description, 1);
	}

	public static bool GetButtonUp(string description)
	{
		return test(description, 2);
	}

	/// <summary>The axis value: the positive action's value less the negative one's.</summary>
	public static float GetAxisRaw(string description)
	{
		checkChangeKey();
		Axis x;
		if (!axes.TryGetValue(description, out x)) {
			reportUnknown(description);
			return 0f;
		}
		return actionValue(x.positive) - actionValue(x.negative);
	}

	static bool test(string description, int kind)
	{
		checkChangeKey();
		Action a;
		if (!actionsByName.TryGetValue(description, out a)) {
			reportUnknown(description);
			return false;
		}
		return inputTest(a.inputs[0], kind) || inputTest(a.inputs[1], kind);
	}

	// kind 0 held, 1 went down this frame, 2 went up this frame. Mouse movement counts as held
	// while the mouse moves that way.
	static bool inputTest(string input, int kind)
	{
		float m;
		if (mouseMovement(input, out m)) {
			return kind == 0 && m > 0f;
		}
		KeyCode k;
		if (!Enum.TryParse<KeyCode>(input, out k) || k == KeyCode.None) {
			return false;
		}
		if (kind == 1) {
			return Input.GetKeyDown(k);
		}
		if (kind == 2) {
			return Input.GetKeyUp(k);
		}
		return Input.GetKey(k);
	}

	// How far an action pushes an axis: the mouse movement in its direction, 1 for a held key.
	static float actionValue(string description)
	{
		Action a;
		if (!actionsByName.TryGetValue(description, out a)) {
			reportUnknown(description);
			return 0f;
		}
		float v = 0f;
		for (int i = 0; i < 2; i++) {
			float m;
			if (mouseMovement(a.inputs[i], out m)) {
				v = Math.Max(v, m);
			} else if (inputTest(a.inputs[i], 0)) {
				v = Math.Max(v, 1f);
			}
		}
		return v;
	}

	// "Mouse Up/Down/Left/Right": the mouse movement of this frame in that direction (0 or more).
	static bool mouseMovement(string input, out float amount)
	{
		switch (input) {
		case "Mouse Up":
			amount = Math.Max(0f, Input.GetAxisRaw("Mouse Y"));
			return true;
		case "Mouse Down":
			amount = Math.Max(0f, -Input.GetAxisRaw("Mouse Y"));
			return true;
		case "Mouse Left":
			amount = Math.Max(0f, -Input.GetAxisRaw("Mouse X"));
			return true;
		case "Mouse Right":
			amount = Math.Max(0f, Input.GetAxisRaw("Mouse X"));
			return true;
		}
		amount = 0f;
		return false;
	}

	// Once a frame, while a ChangeKey waits: the first key pressed this frame that is not forbidden
	// becomes the binding and is saved.
	static void checkChangeKey()
	{
		if (changingIndex < 0 || lastCheckedFrame == Time.frameCount) {
			return;
		}
		lastCheckedFrame = Time.frameCount;
		foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) {
			if (k == KeyCode.None || !Input.GetKeyDown(k)) {
				continue;
			}
			string name = k.ToString();
			if (forbidden.Contains(name)) {
				continue;
			}
			Action a = actions[changingIndex];
			a.inputs[changingInput - 1] = name;
			changingIndex = -1;
			save(a);
			PlayerPrefs.Save();
			return;
		}
	}

	static void save(Action a)
	{
		PlayerPrefs.SetString(PREFS_PREFIX + a.name, a.inputs[0] + "|" + a.inputs[1]);
	}

	static void reportUnknown(string description)
	{
		if (reportedUnknown.Add(description)) {
			Debug.LogError("cInput: no action or axis named " + description);
		}
	}
}
