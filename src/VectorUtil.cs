using UnityEngine;

public static class VectorUtil
{
	/// <summary>
	/// Rotates v about the X axis by an angle in radians.
	/// </summary>
	public static void RotateX(ref Vector3 v, float angle)
	{
		float sin = Mathf.Sin(angle), cos = Mathf.Cos(angle);
		v = new Vector3(v.x, v.y * cos - v.z * sin, v.y * sin + v.z * cos);
	}

	/// <summary>
	/// Rotates v about the Y axis by an angle in radians.
	/// </summary>
	public static void RotateY(ref Vector3 v, float angle)
	{
		float sin = Mathf.Sin(angle), cos = Mathf.Cos(angle);
		v = new Vector3(v.x * cos + v.z * sin, v.y, -v.x * sin + v.z * cos);
	}

	/// <summary>
	/// The dot product of the 2D vectors (x1, y1) and (x2, y2).
	/// </summary>
	public static float Dot2d(float x1, float y1, float x2, float y2)
	{
		return x1 * x2 + y1 * y2;
	}
}
