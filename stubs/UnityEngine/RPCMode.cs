// Stands in for the Unity engine (legacy networking): UnityEngine.RPCMode.
// The buffered modes are sent like their plain ones; nothing is kept for later joiners.
namespace UnityEngine
{
	public enum RPCMode
	{
		Server = 0,
		Others = 1,
		OthersBuffered = 5,
		All = 2,
		AllBuffered = 6
	}
}
