// Stands in for the Unity engine (legacy networking): the [RPC] attribute that marks a method
// NetworkView.RPC may call on the receiving side.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPCAttribute : Attribute
	{
	}
}
