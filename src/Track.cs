using UnityEngine;

/// <summary>
/// A smooth path through the control points under this object, in their order, with BetweenNodeCount points between each two.
/// </summary>
public class Track : MonoBehaviour
{
	[SerializeField]
	private int _betweenNodeCount = 4;

	public int BetweenNodeCount { get { return _betweenNodeCount; } }

	public TrackControlPoint[] ControlPoints
	{
		get { return GetComponentsInChildren<TrackControlPoint>(); }
	}

	/// <summary>
	/// A Catmull-Rom curve: each control point, then the points between it and the next.
	/// </summary>
	public Vector3[] GetPath()
	{
		TrackControlPoint[] points = ControlPoints;
		int steps = _betweenNodeCount + 1;
		var path = new Vector3[(points.Length - 1) * steps + 1];
		for (int i = 0; i < points.Length - 1; i++)
		{
			Vector3 p0 = points[Mathf.Max(i - 1, 0)].transform.position, p1 = points[i].transform.position;
			Vector3 p2 = points[i + 1].transform.position, p3 = points[Mathf.Min(i + 2, points.Length - 1)].transform.position;
			for (int k = 0; k < steps; k++)
			{
				float t = k / (float)steps, t2 = t * t, t3 = t2 * t;
				path[i * steps + k] = 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
			}
		}
		path[path.Length - 1] = points[points.Length - 1].transform.position;
		return path;
	}
}
