/*
 * Runs an in-game developer console as one Unity component: static Log methods append colored
 * Message values to a capped list (and, while logToFileFlag is set, to debuglog.txt), and OnGUI
 * draws them in a draggable window with Log, Copy Log and Watch Vars tabs. A typed line goes
 * through EvalInputString, which records it in History, lowercases every word and looks up the
 * first word in a table of DebugCommand delegates filled in OnEnable; the command's return value
 * is logged back as OUTPUT. Static entry points reach the component through the lazily created
 * Instance, and Awake removes any second component. LogMessage sets a dirty flag that the next
 * Repaint consumes to rebuild the copy-log text and scroll to the bottom. The #define keeps calls
 * in this file to the Conditional methods; callers in other files keep them only where one of the
 * listed symbols is defined in that file.
 */
#define DEBUG_CONSOLE

#region Using Statements

using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;

using UnityEngine;

#endregion

/// <summary>
/// DebugConsole extends MonoBehaviour
/// </summary>
public class DebugConsole : MonoBehaviour
{
	// Delegate method definition
	public delegate object DebugCommand(params string[] args);

	#region Message Definition

	// A struct because we don't use ref.  True meaningless data structure.
	private struct Message
	{
		/// <summary>
		/// Shared palette for all messages; OnEnable overwrites it with the inspector colors, so
		/// messages built before OnEnable use these built-in defaults.
		/// </summary>
		public static Color defaultColor = Color.white;
		public static Color warningColor = Color.yellow;
		public static Color errorColor = Color.red;
		public static Color systemColor = Color.green;
		public static Color inputColor = Color.green;
		public static Color outputColor = Color.cyan;

		/// <summary>
		/// Raw text; formatted caches the ToGUIString result and stays empty until it is first
		/// built.
		/// </summary>
		private string text;
		private string formatted;
		private MessageType type;

		// Must declare contstructor eventhough its implicit, the 'colors' are the Message colors.
		//
		#region Constructors
		public Message(object messageObject) :
			this(messageObject, MessageType.NORMAL, defaultColor)
		{
		}

		/// <summary>
		/// Custom color with NORMAL type, so ToGUIString shows the text with no prefix.
		/// </summary>
		public Message(object messageObject, Color displayColor) :
			this(messageObject, MessageType.NORMAL, displayColor)
		{
		}

		/// <summary>
		/// Chains to the full constructor with defaultColor, then overrides the color by type;
		/// NORMAL has no case and keeps defaultColor.
		/// </summary>
		public Message(object messageObject, MessageType messageType) :
			this(messageObject, messageType, defaultColor)
		{
			switch (messageType) {
			case MessageType.ERROR:
				this.color = errorColor;
				break;
			case MessageType.SYSTEM:
				this.color = systemColor;
				break;
			case MessageType.WARNING:
				this.color = warningColor;
				break;
			case MessageType.OUTPUT:
				this.color = outputColor;
				break;
			case MessageType.INPUT:
				this.color = inputColor;
				break;
			}
		}

		/// <summary>
		/// Chaining to this() zeroes every field, including the auto-property's backing field,
		/// before the body assigns them, as a struct constructor needs.
		/// </summary>
		public Message(object messageObject, MessageType messageType, Color displayColor) : this()
		{
			// A null message becomes the literal "<null>", so the formatting code always has a
			// string to work on.
			this.text = (messageObject == null) ? "<null>" : (messageObject.ToString());
			this.formatted = string.Empty;
			this.type = messageType;
			this.color = displayColor;
		}
		#endregion

		public Color color { get; private set; }

		#region Static "Factory" Methods
		/// <summary>
		/// Each factory pairs a type with its current static color, so a palette change in OnEnable
		/// only affects messages created afterwards.
		/// </summary>
		public static Message Log(object message)
		{
			return new Message(message, MessageType.NORMAL, defaultColor);
		}

		public static Message System(object message)
		{
			return new Message(message, MessageType.SYSTEM, systemColor);
		}

		public static Message Warning(object message)
		{
			return new Message(message, MessageType.WARNING, warningColor);
		}

		public static Message Error(object message)
		{
			return new Message(message, MessageType.ERROR, errorColor);
		}

		public static Message Output(object message)
		{
			return new Message(message, MessageType.OUTPUT, outputColor);
		}

		public static Message Input(object message)
		{
			return new Message(message, MessageType.INPUT, inputColor);
		}
		#endregion

		/*
		 * For when the message is displayed in-game using the Unity GUI system.
		 * 
		 * Since Unity GUI doesn't recognize key commands like [Shift + Enter]
		 * we need to build a string that is aware and formatted for a text display area.
		 */
		public override string ToString()
		{
			// Errors and warnings get the enum name in brackets, e.g. "[ERROR] disk full"; this
			// form goes to debuglog.txt and the Copy Log tab, while the Log tab draws ToGUIString.
			switch (this.type) {
			case MessageType.ERROR:
			case MessageType.WARNING:
				return string.Format("[{0}] {1}", this.type, this.text);
			}
			return this.ToGUIString();
		}

		public string ToGUIString()
		{
			// The cached text is returned when set; an empty result, such as a NORMAL message with
			// empty text, is rebuilt on each call.
			if (string.IsNullOrEmpty(this.formatted) == false)
				return this.formatted;

			switch (this.type) {
			case MessageType.INPUT:
				this.formatted = string.Format(">>> {0}", this.text);
				break;
			case MessageType.OUTPUT:
				// Output can span lines: outer newlines are trimmed and each line gets its own
				// prefix, so "a\nb\n" becomes "= a\n= b\n".
				string[] items = this.text.Trim(new[]{ '\n' }).Split('\n');
				StringBuilder builder = new StringBuilder();
				foreach (string s in items) {
					builder.AppendFormat("= {0}\n", s);
				}
				this.formatted = builder.ToString();
				break;
			case MessageType.SYSTEM:
				this.formatted = string.Format("# {0}", this.text);
				break;
			case MessageType.WARNING:
				this.formatted = string.Format("* {0}", this.text);
				break;
			case MessageType.ERROR:
				this.formatted = string.Format("** {0}", this.text);
				break;
			default:
				this.formatted = this.text;
				break;
			}

			return this.formatted;
		}
	}

	#endregion

	#region Nested History Class

	/// <summary>
	/// Internal class to track command history.
	/// </summary>
	class History
	{
		/// <summary>
		/// index is 0 when not browsing and negative while walking back; the entry shown is
		/// history[Count + index].
		/// </summary>
		int index;
		/// <summary>
		/// Text typed before browsing began, handed back when browsing runs off either end.
		/// </summary>
		string current;
		List<string> history = new List<string>();

		public History()
		{
		}

		/// <summary>
		/// Adding resets browsing, so the next Up starts again from the newest entry.
		/// </summary>
		public void Add(string item)
		{
			this.history.Add(item);
			this.index = 0;
		}

		/// <summary>
		/// With entries [a, b, c], next=true (Up) moves index to -1, -2, -3 and returns c, b, a;
		/// one more step gives Count + index = -1, so index resets and the saved text returns.
		/// next=false from index 0 gives Count + index = Count, also out of range, so it returns
		/// the saved text.
		/// </summary>
		public string Fetch(string current, bool next)
		{
			// The live input is only captured at the start of a walk, not in the middle of one.
			if (this.index == 0)
				this.current = current;

			if (this.history.Count == 0)
				return current;

			this.index += next ? -1 : 1;

			// Valid positions are 0 to Count - 1; stepping outside ends the walk and restores what
			// the user had typed.
			if (this.history.Count + this.index < 0 || this.history.Count + this.index > this.history.Count - 1) {
				this.index = 0;
				return this.current;
			}

			return this.history[(this.history.Count + this.index)];
		}
	}

	#endregion

	#region Message Type Enum

	/// <summary>
	/// Picks the prefix in ToGUIString and the color in the type-only constructor; NORMAL gets
	/// neither a prefix nor a type color.
	/// </summary>
	public enum MessageType
	{
		NORMAL,
		WARNING,
		ERROR,
		SYSTEM,
		INPUT,
		OUTPUT,
	}

	#endregion

	/// <summary>
	/// Set in Awake; activateGUI and deactivateGUI use it directly, without the lazy creation that
	/// Instance does.
	/// </summary>
	private static DebugConsole thisInstance;
	public int GuiDepth = 1;

	private const string VERSION = "3.0";
	/// <summary>
	/// Control name given to the input box so OnGUI can tell when it has keyboard focus.
	/// </summary>
	private const string ENTRYFIELD = "DebugConsoleEntryField";

	/// <summary>
	/// When true, every logged message is appended to debuglog.txt as soon as it arrives.
	/// </summary>
	public static bool logToFileFlag = true;

	/// <summary>
	/// OnGUI drops the oldest messages until the list is no longer than this.
	/// </summary>
	public int maxLinesForDisplay = 500;
	/// <summary>
	/// Static, so Unity does not serialize it per object; change it from code.
	/// </summary>
	public static KeyCode toggleKey = KeyCode.BackQuote;
	/// <summary>
	/// Inspector colors, copied into the Message palette in OnEnable.
	/// </summary>
	public Color defaultColor = Message.defaultColor;
	public Color warningColor = Message.warningColor;
	public Color errorColor = Message.errorColor;
	public Color systemColor = Message.systemColor;
	public Color inputColor = Message.inputColor;
	public Color outputColor = Message.outputColor;

	// Console state booleans
	private bool justOpened;

	// Current state of the console
	private bool _isOpen = false;

	#region Member Objects

	// Singleton
	private static DebugConsole _instance;

	// Logged Messages
	private List<Message> _messages = new List<Message>();

	// Command Input History
	private History _history = new History();

	// Command Table
	private Dictionary<string, DebugCommand> _cmdTable = new Dictionary<string, DebugCommand>();

	// Watch Vars Table
	private Dictionary<string, WatchVarBase> _watchVarTable = new Dictionary<string, WatchVarBase>();

	// Current command input
	private string _inputString = string.Empty;

	// Scroll Position
	private Vector2 _logScrollPos = Vector2.zero;
	/// <summary>
	/// Each tab keeps its own scroll position, so switching tabs keeps its place.
	/// </summary>
	private Vector2 _rawLogScrollPos = Vector2.zero;
	private Vector2 _watchVarsScrollPos = Vector2.zero;

	// Window Position and Size (for resizing and dragging)
	private Rect _windowRect;

	// string for GUI display
	private StringBuilder _displayString = new StringBuilder();

	// Rectangle definitions
	private readonly Rect scrollRect = new Rect(10.0f, 20.0f, 680.0f, 362.0f);
	/// <summary>
	/// Fixed layout inside the 700x450 window set in OnEnable: the input box and Enter button share
	/// a row under the scroll area, with the tab toolbar below them.
	/// </summary>
	private readonly Rect inputRect = new Rect(10.0f, 388.0f, 628.0f, 24.0f);
	private readonly Rect enterRect = new Rect(640.0f, 388.0f, 50.0f, 24.0f);
	private readonly Rect toolbarRect = new Rect(16.0f, 416.0f, 666.0f, 25.0f);

	// layout helpers
	private Rect messageLine = new Rect(4.0f, 0.0f, 264.0f, 20.0f);
	/// <summary>
	/// Negative gap, so each log line starts 4 pixels above where the previous label's measured
	/// height ends.
	/// </summary>
	private int lineOffset = -4;

	// Toolbar tabs
	private int toolbarIndex = 0;
	/// <summary>
	/// Order must match windowMethods in OnEnable, because the selected index picks the window
	/// function.
	/// </summary>
	private string[] tabs = new string[] {
		"Log",
		"Copy Log",
		"Watch Vars"
	};

	// Inner rect for ScrollView, GUI.skin.label for style information.
	private Rect innerRect = new Rect(0, 0, 0, 0);
	/// <summary>
	/// Reused for every label to avoid allocating per line per frame.
	/// </summary>
	private GUIContent guiContent = new GUIContent();

	// GUI interaction flags
	private bool dirty;

	// Unity GUI Renderer booleans
	private bool _scaled = false;
	/// <summary>
	/// Uniform scale applied to GUI.matrix on high-DPI screens; restoreMatrix holds the matrix to
	/// put back afterwards.
	/// </summary>
	private Vector3 _guiScale = Vector3.one;
	private Matrix4x4 restoreMatrix = Matrix4x4.identity;

	// Stat support.
	FPSCounter fps;
	/// <summary>
	/// Row rects for the watch table, seeded from messageLine in OnEnable.
	/// </summary>
	Rect nameRect;
	Rect valueRect;
	/// <summary>
	/// Content height measured on the last draw of Log or Watch Vars, shared by both tabs and used
	/// to size the next scroll view's inner rect.
	/// </summary>
	int innerHeight;

	// delegate methods
	GUI.WindowFunction[] windowMethods;

	// this may be needed, using skin.label to calculate heights.
	GUIStyle labelStyle;
	#endregion

	/// <summary>
	/// Relies on Awake having run; before that thisInstance is null.
	/// </summary>
	public static void activateGUI()
	{
		thisInstance.gameObject.SetActive(true);
	}

	public static void deactivateGUI()
	{
		thisInstance.gameObject.SetActive(false);
	}

	#region Accessors/Mutators
	/// <summary>
	/// Goes through Instance, so reading or setting it can create the console object.
	/// </summary>
	public static bool IsOpen
	{
		get { return Instance._isOpen; }
		set { Instance._isOpen = value; }
	}
	#endregion

	#region Unity MonoBehaviour Methods
	/// <summary>
	/// Lazy lookup: the cached component, else one found in the scene, else a new GameObject with a
	/// fresh component, whose Awake then registers itself as the instance.
	/// </summary>
	private static DebugConsole Instance
	{
		get
		{
			if (_instance == null) {
				// First check in the scene
				_instance = FindObjectOfType(typeof(DebugConsole)) as DebugConsole;

				// Found the instance, return it
				if (_instance != null) {
					return _instance;
				}

				if (!_instance) {
					// Make a GameObject
					GameObject console = new GameObject("__Debug Console__");
					_instance = console.AddComponent<DebugConsole>();
					return _instance;
				}
			}
			return _instance;
		}
	}

	void Awake()
	{
		// A second console removes only its own component, leaving the first one as the single
		// instance.
		if (_instance != null && _instance != this) {
			UnityEngine.GameObject.DestroyImmediate(this, true);
			return;
		}

		// From here both singleton references point at this component, and the log file is emptied
		// once per instance start.
		thisInstance = this;
		_instance = this;

		// Simple delete.
		File.Delete("debuglog.txt");
	}

	void OnEnable()
	{
		int width = 700;
		int height = 450;

		// If screen is more than "normal" support up scaling
		float scaleto = Screen.dpi / 160.0f;
		// Scale is DPI relative to 160, e.g. 320 DPI gives 2.0; a screen reporting 0 DPI or under
		// 1.1x stays unscaled.
		if (scaleto != 0.0f && scaleto >= 1.1f) {
			_scaled = true;
			_guiScale.Set(scaleto, scaleto, scaleto);
		}

		// This way because IOS and Android don't have named refs for scalar
		windowMethods = new GUI.WindowFunction[] {
			LogWindow,
			CopyLogWindow,
			WatchVarWindow
			};

		// A new counter starts on each enable, as a coroutine on this component; OnDestroy stops
		// it.
		fps = new FPSCounter();
		StartCoroutine(fps.Update());

		this.nameRect = this.messageLine;
		this.valueRect = this.messageLine;
		// The palette must be copied before the banner messages below so that they use the
		// inspector colors.
		Message.defaultColor = this.defaultColor;
		Message.warningColor = this.warningColor;
		Message.errorColor = this.errorColor;
		Message.systemColor = this.systemColor;
		Message.inputColor = this.inputColor;
		Message.outputColor = this.outputColor;

		this._windowRect = new Rect(
			30, 30,
			width, height);

		LogMessage(Message.System(string.Format(" DebugConsole version {0}", VERSION)));
		LogMessage(Message.System(" type '/?' for available commands."));
		LogMessage(Message.Log(string.Empty));

		// Registration overwrites by lowercased key, so running OnEnable again replaces entries
		// instead of adding duplicates; several names can share one handler, as kill does.
		RegisterCommandCallback("close", this.CMDClose);
		RegisterCommandCallback("clear", this.CMDClear);
		RegisterCommandCallback("sys", this.CMDSystemInfo);
		RegisterCommandCallback("hud", this.CMD_hud);
		RegisterCommandCallback("fparms", this.CMD_fparms);
		RegisterCommandCallback("weather", this.CMD_weather);
		RegisterCommandCallback("timerate", this.CMD_timerate);
		RegisterCommandCallback("d_stats", this.CMD_d_stats);
		RegisterCommandCallback("d_time", this.CMD_d_time);
		// fov must be here, as it is in release version also
		RegisterCommandCallback("fov", this.CMD_fov);
		RegisterCommandCallback("kill", this.CMD_kill);
		RegisterCommandCallback("die", this.CMD_kill);
		RegisterCommandCallback("unstick", this.CMD_kill);
		RegisterCommandCallback("respawn", this.CMD_kill);
		RegisterCommandCallback("flush", this.CMD_flush);
		RegisterCommandCallback("tflush", this.CMD_tflush);
		RegisterCommandCallback("resetprefs", this.CMD_resetprefs);
		RegisterCommandCallback("/?", this.CMDHelp);



		// Cheats and admin commands.
		if (TheDeadLinger.ReleaseMode == false) {
			// Only registered outside release mode, so in release builds these names fall through
			// to the Unknown Command reply.
			RegisterCommandCallback("zdraw", this.CMD_zdraw);
			RegisterCommandCallback("weaponfov", this.CMD_weaponfov);
			RegisterCommandCallback("tp", this.CMD_tp);
			RegisterCommandCallback("spawn", this.CMD_spawn);
			RegisterCommandCallback("starve", this.CMD_starve);
			RegisterCommandCallback("infect", this.CMD_infect);
			RegisterCommandCallback("d_trap", this.CMD_d_trap);
			RegisterCommandCallback("validate", this.CMDValidateResources);
			RegisterCommandCallback("fast", this.CMD_fast);
			RegisterCommandCallback("god", this.CMD_god);
			RegisterCommandCallback("ai", this.CMD_ai);
			RegisterCommandCallback("tpb", this.CMD_tpb);
			RegisterCommandCallback("dumbzeds", this.CMD_dumbzeds);
			RegisterCommandCallback("zedhold", this.CMD_zedhold);
			RegisterCommandCallback("d_pos", this.CMD_d_pos);
			RegisterCommandCallback("d_rpc", this.CMD_d_rpc);
			RegisterCommandCallback("d_threads", this.CMD_d_threads);
			RegisterCommandCallback("d_player", this.CMD_d_player);
			RegisterCommandCallback("d_net", this.CMD_d_net);
			RegisterCommandCallback("d_servers", this.CMD_d_servers);
		}
	}

	/// <summary>
	/// Unity calls this for each GUI event; the toggle key, the Return and arrow keys in the input
	/// box, and the dirty rebuild each check the event type so they act once per key press or
	/// repaint.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG_CONSOLE")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
	void OnGUI()
	{
		Event e = Event.current;

		// Scaling to account for high dpi go first, because its simple.
		if (_scaled) {
			// The scaled matrix must be restored on every exit path, including the early return
			// while closed.
			restoreMatrix = GUI.matrix;
			GUI.matrix = GUI.matrix * Matrix4x4.Scale(_guiScale);
		}

		// Ensure we don't store more messages than necessary
		while (_messages.Count > this.maxLinesForDisplay) {
			// Trimming happens here rather than in LogMessage, so the list can exceed the cap
			// briefly between GUI events.
			_messages.RemoveAt(0);
		}

		// Handle Input
		// open if closed, and close if open.
		if (e.keyCode == toggleKey && e.type == EventType.KeyDown) {
			// Opening also switches to the menu cursor and sets justOpened so DrawBottomControls
			// focuses the input box once.
			_isOpen = !_isOpen;
			if (_isOpen) {
				InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_Menu);
				justOpened = true;
			}
		}
		if (!_isOpen) {
			if (_scaled) {
				GUI.matrix = restoreMatrix;
			}
			return;
		}

		// innerRect.width is shared by all three tab functions and is set before GUI.Window runs
		// the selected one.
		this.labelStyle = GUI.skin.label;
		this.innerRect.width = this.messageLine.width;

		// The fixed id -1111 keeps the window's identity stable across frames; the title shows
		// version, fps, the scenario seed (empty with no scenario) and the network address string.
		_windowRect = GUI.Window(
			-1111,
			_windowRect,
			windowMethods[toolbarIndex],
			string.Format("Console v{0}\tfps: {1:00.0} Seed '{2}' {3}",
				VERSION,
				fps.current,
				Scenario.Singleton == null ? string.Empty : Scenario.Singleton.seedString,
				TDLNetScript.ipString));

		// tricked it, so it does not go beneath HUD window (since thats a static window), still will not go above pause menu, but this is fine
		// we're using the same id so that it doesn't flicker between windows.
		GUI.BringWindowToFront(-1111);

		// Command interface, is there a better way to do this than subscribing to events?  I'm sure.
		// e.type is to make sure it is the right event so it does not repeatedly fire.
		if (GUI.GetNameOfFocusedControl() == ENTRYFIELD
			&& e.isKey
			&& e.type == EventType.KeyDown) {
			// Return runs the line and then clears the box; Up passes next=true, which walks
			// toward older history entries.
			if (e.keyCode == KeyCode.Return) {

				// ENTER KEY - send command
				EvalInputString(this._inputString);
				_inputString = string.Empty;
			} else if (e.keyCode == KeyCode.UpArrow) {
				_inputString = _history.Fetch(_inputString, true);
			} else if (e.keyCode == KeyCode.DownArrow) {
				_inputString = _history.Fetch(_inputString, false);
			}
		}

		// Scaling matrix was on earlier.
		if (_scaled) {
			GUI.matrix = restoreMatrix;
		}

		// scrolls down, no scroll needed for Copy Log.
		if (dirty && e.type == EventType.Repaint) {
			// A large offset pins both scroll views to the bottom; GUI clamps it to the content
			// height.
			this._logScrollPos.y = 50000;
			this._rawLogScrollPos.y = 50000;

			// Rebuilt only on a Repaint after a change, so the copy-log text is not regenerated on
			// every event.
			BuildDisplayString();
			dirty = false;
		}
	}
	void OnDestroy()
	{
		// Stops the FPS counter coroutine started in OnEnable.
		StopAllCoroutines();
	}

	#endregion
	#region Global Debug Access Methods

	/// <summary>
	/// Writes straight to debuglog.txt whatever logToFileFlag is, without touching the on-screen
	/// list.
	/// </summary>
	public static void LogToFile(object message)
	{
		File.AppendAllText("debuglog.txt", message.ToString() + "\r\n");
	}

	/// <summary>
	/// Every Log overload returns its argument, so a call can wrap an expression and pass its value
	/// through.
	/// </summary>
	public static object Log(object message)
	{
		Instance.LogMessage(Message.Log(message));
		return message;
	}

	public static object LogFormat(string format, params object[] args)
	{
		// Formats first, so the stored message is the finished string.
		return Log(string.Format(format, args));
	}

	/// <summary>
	/// Type-only overload: the Message constructor chooses the color from the type.
	/// </summary>
	public static object Log(object message, MessageType messageType)
	{
		Instance.LogMessage(new Message(message, messageType));
		return message;
	}

	public static object Log(object message, Color displayColor)
	{
		Instance.LogMessage(new Message(message, displayColor));
		return message;
	}

	public static object Log(object message, MessageType messageType, Color displayColor)
	{
		Instance.LogMessage(new Message(message, messageType, displayColor));
		return message;
	}

	public static object LogWarning(object message)
	{
		Instance.LogMessage(Message.Warning(message));
		return message;
	}

	public static object LogError(object message)
	{
		Instance.LogMessage(Message.Error(message));
		// Also sent to Unity's console, where the struct's ToString gives the "[ERROR] ..." form.
		Debug.Log(Message.Error(message));
		return message;
	}


	public static void LogTemporary(object message)
	{
		// Shown for 4 seconds; the float overloads take the duration instead.
		debug_text_script.showTemporaryString(message.ToString(), 4);
	}


	public static void LogTemporary2(object message)
	{
		debug_text_script.showTemporaryString2(message.ToString(), 4);
	}


	public static void LogTemporary(object message, float duration)
	{
		debug_text_script.showTemporaryString(message.ToString(), duration);
	}


	public static void LogTemporary2(object message, float duration)
	{
		debug_text_script.showTemporaryString2(message.ToString(), duration);
	}

	/// <summary>
	/// On failure the message is logged as an error before the throw, so it reaches the console
	/// even if the exception is caught.
	/// </summary>
	public static object Assert(bool tf, string message)
	{
		if (tf == false) {
			string m = "Assert failed: " + message;
			LogError(m);
			throw new Exception(m);
		}
		return message;
	}

	/// <summary>
	/// Clear the content of the console */
	/// </summary>
	[System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG_CONSOLE")]
	public static void Clear()
	{
		// Calls to these static wrappers are compiled only where one of the listed symbols is
		// defined at the call site.
		Instance.ClearLog();
	}

	[System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
	[System.Diagnostics.Conditional("DEBUG_CONSOLE")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void Execute(string commandString)
	{
		Instance.EvalInputString(commandString);
	}

	[System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG_CONSOLE")]
	public static void RegisterCommand(string commandString, DebugCommand commandCallback)
	{
		Instance.RegisterCommandCallback(commandString, commandCallback);
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
	[System.Diagnostics.Conditional("DEBUG_CONSOLE")]
	public static void UnRegisterCommand(string commandString)
	{
		Instance.UnRegisterCommandCallback(commandString);
	}

	[System.Diagnostics.Conditional("DEBUG_CONSOLE")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
	public static void RegisterWatchVar(WatchVarBase watchVar)
	{
		Instance.AddWatchVarToTable(watchVar);
	}

	[System.Diagnostics.Conditional("DEBUG_CONSOLE")]
	[System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void UnRegisterWatchVar(string name)
	{
		Instance.RemoveWatchVarFromTable(name);
	}

	#endregion
	#region Built-in Commands

	/// <summary>
	/// Each command receives the full lowercased word list with its own name at args[0], and
	/// returns an object that EvalInputString logs as OUTPUT.
	/// </summary>
	private object CMDClose(params string[] args)
	{
		_isOpen = false;
		return "closed";
	}

	private object CMDClear(params string[] args)
	{
		ClearLog();
		return "clear";
	}

	private object CMD_d_pos(params string[] args)
	{
		// The debug toggles flip a static flag and echo its new value.
		debug_text_script.d_pos = !debug_text_script.d_pos;
		return "d_pos " + debug_text_script.d_pos;
	}

	private object CMD_d_rpc(params string[] args)
	{
		TheDeadLinger.enableSendRPCDebug = !TheDeadLinger.enableSendRPCDebug;
		return "d_rpc " + TheDeadLinger.enableSendRPCDebug;
	}

	private object CMD_d_threads(params string[] args)
	{
		debug_text_script.d_threads = !debug_text_script.d_threads;
		return "d_threads " + debug_text_script.d_threads;
	}

	private object CMD_d_player(params string[] args)
	{
		debug_text_script.d_player = !debug_text_script.d_player;
		return "d_player" + debug_text_script.d_player;
	}

	private object CMD_d_net(params string[] args)
	{
		debug_text_script.d_net = !debug_text_script.d_net;
		return "d_net" + debug_text_script.d_net;
	}

	private object CMD_d_servers(params string[] args)
	{
		// PollHostList returns the list from the previous request and RequestHostList asks for a
		// fresh one, so the hosts appear on a later call.
		string r = "Hosts:\n";
		HostData[] hd = MasterServer.PollHostList();
		foreach (HostData h in hd) {
			r += h.gameType + " " + h.gameName + " " + h.ip + " " + h.comment + "\n";
		}
		MasterServer.RequestHostList(TDLNetScript.UnityGameType);
		return r;
	}


	private object CMD_starve(params string[] args)
	{
		TDLPlayer.fastHunger = !TDLPlayer.fastHunger;
		return "starve: fast hunger flag = " + TDLPlayer.fastHunger;
	}

	private object CMD_infect(params string[] args)
	{
		// Each call adds 30 seconds of infection time to the local player.
		LocalPlayerManager.p.tdlPlayer.infectedTimeSec += 30;
		return "infect: time = " + LocalPlayerManager.p.tdlPlayer.infectedTimeSec.ToString("##0.0") +
		"  Risk = " + LocalPlayerManager.p.tdlPlayer.infectionRiskZeroToOnehundred.ToString("##0.0");
	}

	/// <summary>
	/// Net effect is a toggle of hideHud; the reply reports whether the HUD is now shown.
	/// </summary>
	private object CMD_hud(params string[] args)
	{
		// so console can toggle and give key combo
		if (InGameHud.hideHud == false)
			InGameHud.hideHud = !InGameHud.hideHud;
		else
			InGameHud.hideHud = false;
		return "hud " + (!InGameHud.hideHud);
	}

	private object CMD_fparms(params string[] args)
	{
		// so console can toggle and give key combo
		InGameHud.hideFPArms = !InGameHud.hideFPArms;
		return "FP arms " + (!InGameHud.hideFPArms);
	}

	private object CMD_dumbzeds(params string[] args)
	{
		ZombieGameObject.dumbzeds = !ZombieGameObject.dumbzeds;
		return "dumbzeds " + ZombieGameObject.dumbzeds;
	}

	private object CMD_zedhold(params string[] args)
	{
		ZombieGameObject.dumbzedsHold = !ZombieGameObject.dumbzedsHold;
		return "zedhold " + ZombieGameObject.dumbzedsHold;
	}

	private object CMD_ai(params string[] args)
	{
		ZombieGameObject.zombieAIOn = !ZombieGameObject.zombieAIOn;
		return "zombie ai " + ZombieGameObject.zombieAIOn;
	}

	private object CMD_zdraw(params string[] args)
	{
		ZombieGameObject.zombieDrawOn = !ZombieGameObject.zombieDrawOn;
		return "zombie draw " + ZombieGameObject.zombieDrawOn;
	}

	/// <summary>
	/// "flush force" (any case, since words are lowercased) sets the scenario's write flag and all
	/// four flags of every block before flushing, so everything is rewritten.
	/// </summary>
	private object CMD_flush(params string[] args)
	{
		// map/terrain file.  Ctrl-L in game also is this command.
		if (args.Length > 1 && args[1] == "force") {
			Scenario.Singleton.needsWrite = true;
			foreach (ScenarioBlock sb in Scenario.Singleton.blocks.Values) {
				sb.needsWrite = true;
				sb.farStaticNeedsWrite = true;
				sb.nearStaticNeedsWrite = true;
				sb.nearDynamicNeedsWrite = true;
			}
		}
		Scenario.Singleton.flushAllToDisk();
		return "flushed World to disk. (the command 'flush force' will force a rewrite of everything.)";
	}


	private object CMD_tflush(params string[] args)
	{
		TheDeadLinger.tdl.forceTerrainReFlush();
		return "terrain forced flush.";
	}


	private object CMD_resetprefs(params string[] args)
	{
		TheDeadLinger.setDefaultAdvancedGraphicsPrefs();
		TheDeadLinger.setDefaultAudioPrefs();
		return "Player preferences set to defaults. (graphics and audio)";
	}


	private object CMD_god(params string[] args)
	{
		LocalPlayerManager.p.tdlPlayer.godMode = !LocalPlayerManager.p.tdlPlayer.godMode;
		return "god mode " + LocalPlayerManager.p.tdlPlayer.godMode;
	}


	private object CMD_fast(params string[] args)
	{
		if (LocalPlayerManager.p.tdlPlayer.avatar) {
			TDLCharacterMotor tcc = LocalPlayerManager.p.tdlPlayer.avatar.GetComponent<TDLCharacterMotor>();
			if (tcc != null) {
				tcc.DebugFastSpeeds = !tcc.DebugFastSpeeds;
				return "Fast mode: " + tcc.DebugFastSpeeds;
			}
		}
		return "no player avatar or TDL Character Motor.";
	}

	private object CMD_kill(params string[] args)
	{
		// With no argument the local player's hit points go to 0 and it dies with EmptyHand damage
		// credited to itself; "kill local" outside release mode calls killLocal; any other
		// argument does nothing but still replies "killed".
		if (args.Length == 1) {
			LocalPlayerManager.p.tdlPlayer.hitPoints = 0;
			LocalPlayerManager.p.tdlPlayer.startDie(eDamageType.eDamageType_EmptyHand, LocalPlayerManager.p.tdlPlayer);
		} else if (TheDeadLinger.ReleaseMode == false && args[1] == "local") {
			TheDeadLinger.tdl.killLocal();
		}
		return "killed";
	}

	private object CMD_spawn(params string[] args)
	{
		if (args.Length == 1) {
			return "spawn <number> entityname [entityname ...]  (also can use category names)";
		}

		float spawnnumberdist = 2.0f;
		float spawnnumberdist2 = 0;
		int count = 1;
		int argidx = 1;
		bool doall = false;

		// Forms: "spawn all pat*" spawns every match once; "spawn 3 name" spawns three; in "spawn
		// name" TryParse fails and leaves count at 0, so count is set back to 1 and args[1] is
		// read as a name.
		if (args[1] == "all") {
			doall = true;
			argidx = 2;
			count = 1;
		} else if (int.TryParse(args[1], out count) == false) {
			count = 1;
		} else {
			if (args.Length == 2) {
				return "spawn [number or all] entityname [entityname ...]  (also can use category names, and trailing * for wildcard)";
			}
			argidx = 2;
		}

		// Each remaining word is handled in turn with the same count, and placement offsets carry
		// over between words.
		for (; argidx < args.Length; ++argidx) {
			List<string> myspawns = new List<string>();
			int times = count;
			// A word with * is matched against all entity names; without all, count names are
			// drawn at random (repeats possible) and each spawned once, e.g. "spawn 3 zed*" gives
			// three random matches.
			if (args[argidx].IndexOf("*") >= 0) {
				foreach (Entity e in Entity.entities.Values) {
					if (TDLStringHelpers.WildcardMatch(e.entityName, args[argidx], false)) {
						myspawns.Add(e.entityName);
					}
				}
				if (myspawns.Count == 0) {
					return "spawn: No such entity names pattern=: " + args[argidx];
				}
				if (doall == false) {
					List<string> tmp = new List<string>();
					for (int j = 0; j < count; j++) {
						tmp.Add(myspawns[RandomGenerator.Singleton.nextInRange(0, myspawns.Count)]);
					}
					myspawns = tmp;
				}
				times = 1;
			} else {
				myspawns.Add(args[argidx]);
			}

			if (myspawns.Count == 0) {
				return "spawn: No such entity or category name: " + args[argidx];
			}

			foreach (string spawnName in myspawns) {
				string entity = CategoryReader.resolveName(spawnName);
				// Names that resolve to "none" are skipped silently, while an unknown entity ends
				// the command with an error after any earlier spawns have been made.
				if (entity != "none") {

					Entity e = Entity.GetEntityByName(entity);

					if (e == null) {
						return "spawn: No such entity or category: " + entity;
					}

					for (int j = 0; j < times; j++) {
						// Spawns march forward from 2 units ahead in 0.8 steps; past 10 the row
						// restarts at 2 and shifts 0.8 to the right, so a batch forms a grid
						// instead of a pile.
						WorldPosition wp = LocalPlayerManager.p.tdlPlayer.wp + LocalPlayerManager.p.tdlPlayer.avatar.transform.forward * spawnnumberdist + LocalPlayerManager.p.tdlPlayer.avatar.transform.right * spawnnumberdist2;
						spawnnumberdist += 0.8f;
						if (spawnnumberdist > 10.0) {
							spawnnumberdist = 2.0f;
							spawnnumberdist2 += 0.8f;
						}
						// keep the spawn above the ground
						float alt = Scenario.Singleton.altitudeAt(wp);
						// If the ground is above the point, the spawn is lifted to 1 unit over the
						// ground.
						if (alt > wp.y) {
							wp.y = alt + 1;
						}

						WorldObjectFactory.makeWorldObject(
							WorldObject.getNextUid(),
							entity,
							wp,
							RandomGenerator.Singleton.randomPlanarRotation(),
							eWorldObjectGroup.eWorldObjectGroup_NearDynamic
							);
					}
				}
			}
		}
		return "spawned";
	}


	private object CMD_weather(params string[] args)
	{
		// With no argument only the usage text is logged; otherwise a non-numeric word falls back
		// to the first partly cloudy style, and "lock" or "unlock" as a third word sets or clears
		// staticWeather.
		if (args.Length == 1) {
			Log("Must have a weather number: 1 fog, 2 light rain, 3 storm, 4 Partly CLoudy, 5 PC 2, 6 PC 3, 7 Clear 1, 8 C 2, 9 Cloudy, 10 Butteflies, 11 Mostly Clouds, 12 Heavy Rain, 13 Leaves.");
		} else {
			int weatherNumber;
			if (!int.TryParse(args[1], out weatherNumber))
				weatherNumber = (int)eWeatherStyle.eWeatherStyle_PartlyCloudy1;
			UniStormWeatherSystem_C.Instance.weatherForecaster = (eWeatherStyle)weatherNumber;
			if (args.Length > 2 && args[2] == "lock") {
				UniStormWeatherSystem_C.Instance.staticWeather = true;
			}
			if (args.Length > 2 && args[2] == "unlock") {
				UniStormWeatherSystem_C.Instance.staticWeather = false;
			}
		}
		return "weather set to " + UniStormWeatherSystem_C.Instance.weatherForecaster + (UniStormWeatherSystem_C.Instance.staticWeather ? " (locked)" : "");
	}


	private object CMD_timerate(params string[] args)
	{
		// Both values are required; a word that fails to parse becomes 0 through TryParse and is
		// then raised to the 10-second floor, e.g. "timerate abc 600" sets day 10 and night 600.
		if (args.Length < 3) {
			Log("Must have a day length and night length in seconds (2400 1500  default [40 and 25 minutes])");
		} else {
			float day = 2400;
			float night = 1500;
			float.TryParse(args[1], out day);
			float.TryParse(args[2], out night);

			if (day < 10) {
				day = 10;
			}
			if (night < 10) {
				night = 10;
			}

			UniStormWeatherSystem_C.Instance.dayLength = day;
			UniStormWeatherSystem_C.Instance.nightLength = night;
		}
		return "timerates set to day=" + UniStormWeatherSystem_C.Instance.dayLength + " night=" + UniStormWeatherSystem_C.Instance.nightLength;
	}


	private object CMD_d_trap(params string[] args)
	{
		// zeds only
		ZombieGameObject.zombieDebugUid = 0;
		// TryParse writes straight into zombieDebugUid, which is left at 0 on failure.
		if (args.Length < 2 || int.TryParse(args[1], out ZombieGameObject.zombieDebugUid) == false) {
			return "d_trap Error.  Must have a uid after it";
		}
		return "d_trap " + ZombieGameObject.zombieDebugUid;
	}


	private object CMD_tp(params string[] args)
	{
		int x, z;
		if (args.Length < 3 || int.TryParse(args[1], out x) == false || int.TryParse(args[2], out z) == false) {
			return "tp Error.  Must have a x and z index after it.";
		}
		// Arguments are indices scaled by 100 with z negated into the first coordinate: "tp 3 5"
		// builds (-500, 200, 300) and replies "tp -5 3".
		WorldPosition p = new WorldPosition(-z * 100.0, 200.0f, x * 100.0f);
		p.setAltitude(1.5f);
		LocalPlayerManager.p.tdlPlayer.setPlayerPosition(p);
		TheDeadLinger.tdl.CheckLocalPlayerPositionAgainstGraphicsOrigin();
		LocalPlayerManager.p.tdlPlayer.avatar.transform.position = p.toClient();
		LocalPlayerManager.p.tdlPlayer.spiral.resetGenerator();
		return "tp " + (-z) + " " + x;
	}


	private object CMD_tpb(params string[] args)
	{
		int x, z;
		if (args.Length < 3 || int.TryParse(args[1], out x) == false || int.TryParse(args[2], out z) == false) {
			return "tpb Error.  Must have a x and z ScenarioBlock index after it.";
		}
		// Built from the block indices and a (50, 0, 50) offset, then moved with the same sequence
		// as tp.
		WorldPosition p = new WorldPosition(x, z, new Vector3(50, 0, 50));
		p.setAltitude(1.5f);

		LocalPlayerManager.p.tdlPlayer.setPlayerPosition(p);
		TheDeadLinger.tdl.CheckLocalPlayerPositionAgainstGraphicsOrigin();
		LocalPlayerManager.p.tdlPlayer.avatar.transform.position = p.toClient();
		LocalPlayerManager.p.tdlPlayer.spiral.resetGenerator();
		return "tp block " + x + " " + z;
	}


	private object CMD_weaponfov(params string[] args)
	{
		// With no argument f stays 50, passes the 30 to 80 check and is not applied, so the call
		// only reports; "reset" writes 50 directly.
		float f = 50;
		float mind = 30;
		if (args.Length == 2) {
			if (args[1] == "?") {
				return "Usage: weaponfov <angle>   or  fov reset";
			} else if (args[1] == "reset") {
				LocalPlayerManager.p.weaponFov = 50;
			} else {
				if (!float.TryParse(args[1], out f)) {
					return "weaponfov - invalid Field of View value. " + args[1];
				}
			}
		}

		if (f < mind) {
			return "fov out of range, " + mind + " to 80";
		}
		if (f > 80) {
			return "fov out of range, " + mind + " to 80";
		}
		if (args.Length == 2) {
			LocalPlayerManager.p.weaponFov = f;
		}
		return "weaponfov (fparms fov) " + LocalPlayerManager.p.weaponFov;
	}


	private object CMD_fov(params string[] args)
	{
		// Forms: "fov 70" sets the normal FOV (50 to 120); "fov iron 40" or "fov scope 30" sets
		// that mode with the floor lowered to 20; "fov reset" sets normal 85, iron 60 and scope
		// 40; with no argument nothing changes and the current values are reported.
		float f = 90;
		float mind = 50;
		if (args.Length == 2) {
			if (args[1] == "?") {
				return "Usage: fov [iron or scope] <angle> or  fov reset";
			} else if (args[1] == "reset") {
				f = 85;
				LocalPlayerManager.p.ironsightFov = 60;
				LocalPlayerManager.p.scopeFov = 40;
			} else {
				if (!float.TryParse(args[1], out f)) {
					return "fov - invalid Field of View value. " + args[1];
				}
			}
		} else {
			if (args.Length == 3) {

				if (!float.TryParse(args[2], out f)) {
					return "fov - invalid Field of View value. " + args[2];
				}
				mind = 20;
			}
		}
		// 666 skips the range check and is applied as 10.
		if (f == 666) {
			f = 10;
		} else {
			if (f < mind) {
				return "fov out of range, " + mind + " to 120";
			}
			if (f > 120) {
				return "fov out of range, " + mind + " to 120";
			}
		}

		if (args.Length == 2) {
			LocalPlayerManager.p.normalFov = f;
			LocalPlayerManager.p.ensureADSMode(true);
		} else {
			if (args.Length == 3) {
				if (args[1] == "iron") {
					LocalPlayerManager.p.ironsightFov = f;
					LocalPlayerManager.p.ensureADSMode(true);
				} else if (args[1] == "scope") {
					LocalPlayerManager.p.scopeFov = f;
					LocalPlayerManager.p.ensureADSMode(true);
				} else {
					return "fov - invalid field type " + args[1] + " must be 'scope' or 'iron'";
				}
			}
		}
		return "fov " + LocalPlayerManager.p.normalFov + "  iron=" + LocalPlayerManager.p.ironsightFov + "  scope=" + LocalPlayerManager.p.scopeFov;
	}


	private object CMD_d_stats(params string[] args)
	{
		debug_text_script.d_stats = !debug_text_script.d_stats;

		return "d_stats " + debug_text_script.d_stats + " (WARNING - when on a performance hog!)";
	}


	private object CMD_d_time(params string[] args)
	{
		debug_text_script.d_time = !debug_text_script.d_time;
		return "d_time " + debug_text_script.d_time;
	}


	private object CMDValidateResources(params string[] args)
	{

		// Outside a game the command shows a timed popup and returns without validating.
		if (TheDeadLinger.tdl.isInGame == false) {
			PopupDialog.showMessageNoButtonsTimed("Must be in-game for the validate command.", 2);
			return "Must be in-game for validate to work.";
		}

		ValidateResources.validate();
		return "File saved, validation.txt";
	}


	private object CMDHelp(params string[] args)
	{
		StringBuilder buffer = new StringBuilder();

		buffer.AppendLine(":: Command List ::");
		// Lists every registered name in dictionary order, aliases such as die and respawn
		// included.
		foreach (string command in this._cmdTable.Keys) {
			buffer.AppendLine(command);
		}
		buffer.AppendLine(" ");

		return buffer.ToString();
	}


	private object CMDSystemInfo(params string[] args)
	{
		StringBuilder buffer = new StringBuilder();

		buffer.AppendFormat("Unity Ver: {0}\n", Application.unityVersion);
		buffer.AppendFormat("Platform: {0} Language: {1}\n", Application.platform, Application.systemLanguage);
		buffer.AppendFormat("Screen:({0},{1}) DPI:{2} Target:{3}fps\n", Screen.width, Screen.height, Screen.dpi, Application.targetFrameRate);
		buffer.AppendFormat("Level: {0} ({1} of {2})\n", Application.loadedLevelName, Application.loadedLevel, Application.levelCount);
		buffer.AppendFormat("Quality: {0}\n", QualitySettings.names[QualitySettings.GetQualityLevel()]);
		buffer.AppendLine();
		buffer.AppendFormat("Data Path: {0}\n", Application.dataPath);
		buffer.AppendFormat("Cache Path: {0}\n", Application.temporaryCachePath);
		buffer.AppendFormat("Persistent Path: {0}\n", Application.persistentDataPath);
		buffer.AppendFormat("Streaming Path: {0}\n", Application.streamingAssetsPath);
		buffer.AppendLine();

		WebCamDevice[] cams = WebCamTexture.devices;
		if (cams.Length > 0) {
			buffer.AppendLine("Cameras: ");
			foreach (WebCamDevice cam in cams) {
				buffer.AppendFormat("  {0} front:{1}\n", cam.name, cam.isFrontFacing);
			}
		}

		return buffer.ToString();
	}

	#endregion

	#region Console Window Methods

	// GUI.skin.label: Used to calculate height of the label for inner scrollRect area
	// messageLine: Used as the display area per label
	// innerHeight: Move outside the GUI loop, used to calculate the inner scollRect area

	private void DrawBottomControls()
	{
		// Input String box
		GUI.SetNextControlName(ENTRYFIELD);
		_inputString = GUI.TextField(inputRect, _inputString);
		// Removes backquotes typed with the default toggle key; only the literal ` character is
		// removed, whatever toggleKey is set to.
		_inputString = _inputString.Replace("`", string.Empty);
		// Focus is requested once per opening, so later clicks elsewhere are not overridden.
		if (justOpened) {
			GUI.FocusControl(ENTRYFIELD);
			justOpened = false;
		}

		// Enter button
		if (GUI.Button(enterRect, "Enter")) {
			// The Enter button follows the same path as the Return key in OnGUI.
			EvalInputString(this._inputString);
			_inputString = string.Empty;
		}
		// --toolbar switch doesn't work with enums---
		int ti = GUI.Toolbar(toolbarRect, this.toolbarIndex, tabs);
		if (ti != this.toolbarIndex) {
			this.toolbarIndex = ti;
		}
		// Makes the whole window a drag handle; controls drawn before it handle their own clicks
		// first.
		GUI.DragWindow();
	}

	// Index 0 - Log
	private void LogWindow(int windowID)
	{
		GUI.Box(scrollRect, string.Empty);

		// this.innerRect.width set before call
		this.innerRect.height = (innerHeight < scrollRect.height) ? scrollRect.height : innerHeight;

		// The inner height uses innerHeight from the previous draw, so new lines extend the scroll
		// range one frame later.
		_logScrollPos = GUI.BeginScrollView(scrollRect, _logScrollPos, this.innerRect, false, true);
		if (_messages != null || _messages.Count > 0) {

			// custom GUI.contentColor
			Color retcolor = GUI.contentColor;
			// Lines are laid out from y 0 on each draw, each label measured at the fixed line
			// width, so wrapped text takes several rows.
			this.messageLine.y = 0;

			// Display available messages in the console
			foreach (Message message in _messages) {
				GUI.contentColor = message.color;
				guiContent.text = message.ToGUIString();
				this.messageLine.height = labelStyle.CalcHeight(guiContent, this.messageLine.width);
				GUI.Label(this.messageLine, guiContent);

				// line separation offset
				this.messageLine.y += this.messageLine.height + this.lineOffset;
				// Tracks the running bottom edge, never less than the visible height, for the next
				// frame's inner rect.
				innerHeight = (this.messageLine.y > (int)scrollRect.height) ? (int)this.messageLine.y : (int)scrollRect.height;
			}

			// reset color
			GUI.contentColor = retcolor;
		}

		// End the scroll view that we began above.
		GUI.EndScrollView();

		DrawBottomControls();
	}

	// CopyLog string routines
	string GetDisplayString()
	{
		if (_messages == null)
			return string.Empty;
		// Returns the text built by BuildDisplayString on the last dirty Repaint, not a live view
		// of _messages.
		return _displayString.ToString();
	}

	void BuildDisplayString()
	{
		// Setting Length to 0 reuses the builder's buffer.
		_displayString.Length = 0;
		// Normal block loop construct
		foreach (Message m in _messages) {
			_displayString.AppendLine(m.ToString());
		}
	}

	// Index 1 - Copy Log
	private void CopyLogWindow(int windowID)
	{

		guiContent.text = GetDisplayString();

		// Use TextArea style, allows for custom sizing.
		float height = GUI.skin.textArea.CalcHeight(guiContent, messageLine.width);
		// The whole log is one text area measured by its own style, at least as tall as the
		// visible area, so it can be selected and copied as a block.
		this.innerRect.height = (height < scrollRect.height) ? scrollRect.height : height;
		_rawLogScrollPos = GUI.BeginScrollView(this.scrollRect, _rawLogScrollPos, this.innerRect, false, true);
		GUI.TextArea(innerRect, guiContent.text);
		GUI.EndScrollView();

		DrawBottomControls();
	}

	// Index 2 - Watch Vars
	private void WatchVarWindow(int windowID)
	{
		GUI.Box(scrollRect, string.Empty);

		// this.innerRect.width set before call
		this.innerRect.height = (innerHeight < scrollRect.height) ? scrollRect.height : innerHeight;

		_watchVarsScrollPos = GUI.BeginScrollView(scrollRect, _watchVarsScrollPos, this.innerRect, false, true);

		int i = 0;
		nameRect.y = valueRect.y = 0.0f;
		this.nameRect.x = this.messageLine.x;
		// Usable row width: 260 with the default messageLine.
		float width = this.messageLine.width - this.messageLine.x;
		GUIStyle tas = GUI.skin.textArea;

		foreach (KeyValuePair<string, WatchVarBase> kv in _watchVarTable) {
			GUIContent name = new GUIContent(string.Format("{0}:", kv.Value.Name));
			GUIContent value = new GUIContent(kv.Value.ToString());

			float nameMin, valueMin;
			float nameMax, valueMax;

			labelStyle.CalcMinMaxWidth(name, out nameMin, out nameMax);
			tas.CalcMinMaxWidth(value, out valueMin, out valueMax);

			// Hey! We should split the width of the line
			if (nameMax > width) {
				// Name wider than the row: the value keeps its minimum width and the name takes
				// the rest.
				nameRect.width = width - valueMin;
				valueRect.width = valueMin;
				// Hey! We can't split the width and the value is bigger than the name
			} else if (valueMax + nameMax > width) {
				// Both only fit at minimum: the name keeps its minimum and the value takes the
				// rest.
				valueRect.width = width - nameMin;
				nameRect.width = nameMin;
				// Hey! We can fit all the text into a single line
			} else {
				// Everything fits, so both get their full widths.
				valueRect.width = valueMax;
				nameRect.width = nameMax;
			}

			nameRect.height = labelStyle.CalcHeight(name, nameRect.width);
			valueRect.height = tas.CalcHeight(value, valueRect.width);

			// Right-aligns the value: width 260, a value 100 wide and x 4 put it at 164.
			valueRect.x = (width - valueRect.width) + nameRect.x; // messageLine.x is start of line

			GUI.Label(nameRect, name);
			GUI.TextArea(valueRect, value.text);

			// Row step is the taller of the two cells plus 4 pixels.
			float lineOffset = Mathf.Max(nameRect.height, valueRect.height) + 4;

			// y offset from previous
			nameRect.y += lineOffset;
			valueRect.y += lineOffset;
			// Same bottom-edge tracking as the Log tab, written to the shared innerHeight.
			innerHeight = (valueRect.y > (int)scrollRect.height) ? (int)valueRect.y : (int)scrollRect.height;
			i++;
		}

		// End the scroll view that we began above.
		GUI.EndScrollView();

		DrawBottomControls();
	}

	#endregion

	#region Private Implementation

	/// <summary>
	/// Marks dirty so the next Repaint rebuilds the copy text and scrolls down; with logToFileFlag
	/// set it also appends to debuglog.txt on every call.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG_CONSOLE")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
	private void LogMessage(Message msg)
	{
		_messages.Add(msg);
		dirty = true;

		if (logToFileFlag)
			File.AppendAllText("debuglog.txt", msg.ToString() + "\r\n");
	}


	/// <summary>
	/// Leaves dirty as it is; when run through the clear command, the command's own OUTPUT line
	/// sets it right after.
	/// </summary>
	private void ClearLog()
	{
		_messages.Clear();
	}


	/// <summary>
	/// Keys are lowercased to match EvalInputString, which lowercases the typed words; a repeated
	/// name replaces the earlier callback.
	/// </summary>
	private void RegisterCommandCallback(string commandString, DebugCommand commandCallback)
	{
		// Make a copy to always ensure the callback we're adding uses the CORRECT TARGET
		_cmdTable[commandString.ToLower()] = new DebugCommand(commandCallback);
	}


	private void UnRegisterCommandCallback(string commandString)
	{
		_cmdTable.Remove(commandString.ToLower());
	}


	private void AddWatchVarToTable(WatchVarBase watchVar)
	{
		// Keyed by the variable's Name, so a second one with the same name replaces the first.
		_watchVarTable[watchVar.Name] = watchVar;
	}


	private void RemoveWatchVarFromTable(string name)
	{
		_watchVarTable.Remove(name);
	}


	private void EvalInputString(string inputString)
	{
		// Whitespace-only input logs a bare input line and is not added to history.
		inputString = inputString.Trim();

		if (string.IsNullOrEmpty(inputString)) {
			LogMessage(Message.Input(string.Empty));
			return;
		}

		// History keeps the trimmed line with its original case; only the dispatched words are
		// lowercased.
		_history.Add(inputString);
		LogMessage(Message.Input(inputString));

		// Split the string into space delimited pieces.
		List<string> args = new List<string>(inputString.Split(new[]{ ' ' },
			System.StringSplitOptions.RemoveEmptyEntries));

		// Every word is lowercased, so handlers compare against lowercase literals and any case in
		// arguments is lost.
		args = args.ConvertAll<string>(delegate(string low) {
			return low.ToLower();
		});

		// Needs at least one arg to have a 'command' to execute.
		if (_cmdTable.ContainsKey(args[0])) {
			// Send the execution result back as output.
			Log(_cmdTable[args[0]](args.ToArray()), MessageType.OUTPUT);
		} else {
			// Unknown names are echoed as output; a known command's result goes through Log with
			// OUTPUT, so a null result shows as <null>.
			LogMessage(Message.Output(string.Format("*** Unknown Command: {0} ***", args[0])));
		}
	}

	#endregion
}
