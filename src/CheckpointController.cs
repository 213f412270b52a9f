using System;
using UnityEngine;

/// <summary>
/// Keeps where a retry puts the airplane back: the last checkpoint (a CheckpointTrigger below this object) it passed, and, when
/// it restores automatically (free flight), where it last flew a few seconds ago.
/// </summary>
public class CheckpointController : MonoBehaviour
{
	[SerializeField]
	private bool _autoRestore;

	[SerializeField]
	private float _autoSaveInterval = 5f;

	public Action OnEnterCheckpoint;

	private Airplane _airplane;
	private CheckpointTrigger _lastCheckpoint;
	private Airplane.AirplaneSnapshot _checkpointSnapshot;
	private Airplane.AirplaneSnapshot _autoSnapshot;
	private float _autoSaveTimer;

	public void Init(Airplane airplane)
	{
		_airplane = airplane;
		_lastCheckpoint = null;
		_checkpointSnapshot = _autoSnapshot = null;
	}

	public bool HasCheckpoint()
	{
		return _checkpointSnapshot != null || _autoRestore && _autoSnapshot != null;
	}

	public CheckpointTrigger RestoreLastCheckPoint()
	{
		_airplane.RestoreSnapshot(_checkpointSnapshot);
		return _lastCheckpoint;
	}

	/// <summary>
	/// Back to the latest of the last checkpoint and the last automatic save.
	/// </summary>
	public CheckpointTrigger AutoRestore()
	{
		_airplane.RestoreSnapshot(_autoSnapshot ?? _checkpointSnapshot);
		return _lastCheckpoint;
	}

	internal void Enter(CheckpointTrigger checkpoint, Airplane airplane)
	{
		if (airplane != _airplane || checkpoint == _lastCheckpoint || airplane.GetCurrentState() == Airplane.State.Crashed)
		{
			return;
		}
		_lastCheckpoint = checkpoint;
		_checkpointSnapshot = airplane.Snapshot();
		_autoSnapshot = null;
		if (OnEnterCheckpoint != null)
		{
			OnEnterCheckpoint();
		}
	}

	private void Update()
	{
		if (!_autoRestore || _airplane == null || _airplane.GetCurrentState() != Airplane.State.Flying)
		{
			return;
		}
		_autoSaveTimer += GameTime.DeltaTime;
		if (_autoSaveTimer >= _autoSaveInterval)
		{
			_autoSaveTimer = 0f;
			_autoSnapshot = _airplane.Snapshot();
		}
	}
}
