// Stands in for the Unity engine (legacy networking): UnityEngine.NetworkMessageInfo, handed to
// an [RPC] method with the sender, the sender's Network.time when it sent, and the view.
// The tests make one naming a sender to hand a packet to the receiving side.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]

namespace UnityEngine
{
	public struct NetworkMessageInfo
	{
		internal NetworkPlayer m_Sender;
		internal double m_TimeStamp;

		public NetworkPlayer sender { get { return m_Sender; } }
		public double timestamp { get { return m_TimeStamp; } }
	}
}
