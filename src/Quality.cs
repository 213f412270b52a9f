using System;
using UnityEngine;

/// <summary>
/// Graphics settings for the device: terrain detail, its cull distance per layer, and level fog.
/// </summary>
[Serializable]
public class Quality
{
	[SerializeField]
	private bool _terrainDetail = true;

	[SerializeField]
	private float[] _terrainDetailLayerDistances = new float[32];

	[SerializeField]
	private bool _levelFog = true;

	public bool TerrainDetail { get { return _terrainDetail; } }
	public float[] TerrainDetailLayerDistances { get { return _terrainDetailLayerDistances; } }
	public bool LevelFog { get { return _levelFog; } }
}
