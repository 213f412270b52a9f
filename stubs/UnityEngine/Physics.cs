// Stand-in for Unity's physics (placeholder until the physics part lands).
namespace UnityEngine
{
	public static class Physics
	{
		internal static void Simulate(float step) { }
	}
}
