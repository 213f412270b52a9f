// Stand-in for Unity's UnityEngine.Assertions namespace: the game only imports it (no Assert member is called).
namespace UnityEngine.Assertions
{
	public static class Assert { }
}
