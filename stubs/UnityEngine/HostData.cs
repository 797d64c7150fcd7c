// Stands in for the Unity engine (legacy networking): UnityEngine.HostData, one host of the list
// MasterServer.PollHostList returns.
namespace UnityEngine
{
	public sealed class HostData
	{
		public string gameType;
		public string gameName;
		public string comment;
		public string[] ip;
		public int port;
		public int connectedPlayers;
		public int playerLimit;
		public string guid;
	}
}
