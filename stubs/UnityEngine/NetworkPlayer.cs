// Stands in for the Unity engine (legacy networking): UnityEngine.NetworkPlayer. The server is
// player 0, clients get 1, 2, ... from the server; a peer that is not connected is player -1
// with guid "0". Two players are equal when their numbers are.
namespace UnityEngine
{
	public struct NetworkPlayer
	{
		internal int index;
		internal string m_Guid;
		internal string m_IP;
		internal int m_Port;

		internal NetworkPlayer(int index, string guid, string ip, int port)
		{
			this.index = index;
			m_Guid = guid;
			m_IP = ip;
			m_Port = port;
		}

		public string guid { get { return m_Guid ?? "0"; } }
		public string ipAddress { get { return m_IP ?? ""; } }
		public int port { get { return m_Port; } }

		public static bool operator ==(NetworkPlayer lhs, NetworkPlayer rhs)
		{
			return lhs.index == rhs.index;
		}

		public static bool operator !=(NetworkPlayer lhs, NetworkPlayer rhs)
		{
			return lhs.index != rhs.index;
		}

		public override bool Equals(object other)
		{
			return (other is NetworkPlayer) && ((NetworkPlayer)other).index == index;
		}

		public override int GetHashCode()
		{
			return index.GetHashCode();
		}

		public override string ToString()
		{
			return index.ToString();
		}
	}
}
