// Stands in for the Unity engine (legacy networking): UnityEngine.NetworkDisconnection.
namespace UnityEngine
{
	public enum NetworkDisconnection
	{
		LostConnection = 20,
		Disconnected = 19
	}
}
