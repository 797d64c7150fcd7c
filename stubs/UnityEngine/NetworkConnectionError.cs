// Stands in for the Unity engine (legacy networking): UnityEngine.NetworkConnectionError.
namespace UnityEngine
{
	public enum NetworkConnectionError
	{
		NoError = 0,
		ConnectionFailed = 15,
		TooManyConnectedPlayers = 18,
		AlreadyConnectedToAnotherServer = -1,
		CreateSocketOrThreadFailure = -2,
		EmptyConnectTarget = -4,
		NATTargetNotConnected = 69
	}
}
