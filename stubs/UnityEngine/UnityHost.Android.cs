// The host's view of the Android bridge stand-in: every Java constructor and call the game made, in order.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class UnityHost
	{
		public static readonly List<AndroidCall> AndroidCalls = new List<AndroidCall>();
	}
}
