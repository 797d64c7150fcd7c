// Stands in for the Unity engine (UnityEngine.Event): the IMGUI event that OnGUI is called for,
// set by GUIHost.RunOnGUI for each pass of the frame.
namespace UnityEngine
{
	public class Event
	{
		/// <summary>The event being processed; null outside OnGUI.</summary>
		public static Event current;

		public EventType type;
		public KeyCode keyCode;
		public char character;

		public Event()
		{
		}

		public Event(EventType type)
		{
			this.type = type;
		}

		public bool isKey
		{
			get { return type == EventType.KeyDown || type == EventType.KeyUp; }
		}
	}
}
