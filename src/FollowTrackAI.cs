/*
 * Drives a Rigidbody along the point path of a track, keeping a segment index plus a 0–1 fraction
 * within that segment and advancing it each frame by the current speed. The velocity steers toward
 * the interpolated target point. Speed and z roll are blended between the control points the
 * object lies between. Init must run before anything moves, either from Start using the serialized
 * track or from outside. Movement then waits for a delayed Invoke that sets the ready flag. Pause
 * and Resume stash and reapply the Rigidbody's velocities.
 */
using UnityEngine;

public class FollowTrackAI : MonoBehaviour {

	[SerializeField]
	private float _moveSpeed = 10;
	[SerializeField]
	private float _headingDamping = 0.1f;
	[SerializeField]
	private float _moveDamping = 1;
	[SerializeField]
	private bool _loop;
	[SerializeField]
	private bool _currentPositionAsInitial;
	[SerializeField]
	private Track _track;
	[SerializeField]
	private float _startDelayInput;

	private int _pointsPerSegment;

	private Vector3[] _pathPoints;
	private int _currentPathPoint;
	private float _currentPathPointFactor;
	private float _currentSpeed;
	private bool _readyToStart;

	private TrackControlPoint[] _controlPoints;

	private Vector3 _currentHeading;
	private Vector3 _currentTargetPosition;
	private Vector3 _savedVelocity;
	private Vector3 _savedAngularVelocity;

	private bool _paused;

	private bool _inited;

	private Rigidbody _rigidbody;

	private void Start(){
		// The _inited check stops Start from redoing an Init that was already called from outside
		// before Start ran.
		if (_track != null && !_inited) {
			Init (_track, _loop, _currentPositionAsInitial, _startDelayInput, 0);
		}

		_rigidbody = GetComponent<Rigidbody> ();
	}

	public void Init(Track track, bool loop, bool currentPositionAsInitial, float startDelay, int initialNode = 0){
		_inited = true;

		_track = track;

		_loop = loop;
		_currentPositionAsInitial = currentPositionAsInitial;
		_pathPoints = _track.GetPath ();
		_controlPoints = _track.ControlPoints;
		// Each control point owns this many path points, so node i starts at path index i *
		// _pointsPerSegment; with BetweenNodeCount 3, node 2 starts at index 8.
		_pointsPerSegment = _track.BetweenNodeCount + 1;

		_currentPathPoint = initialNode * _pointsPerSegment;
		if (!_currentPositionAsInitial) {
			transform.position = _pathPoints [_currentPathPoint];
		}

		_currentSpeed = _moveSpeed * _controlPoints [initialNode].SpeedFactor;
		_readyToStart = false;

		// Until StartMovement runs, Update returns early, so a delay of 0 still waits for the
		// invoke to fire.
		Invoke ("StartMovement", startDelay);
	}

	private void StartMovement(){
		_readyToStart = true;
	}

	private void Update(){
		if (_paused || _track == null || !_readyToStart)
			return;
		
		float speed = _currentSpeed;
		// With no next point there is no segment to move along, and the target keeps its last
		// value.
		if (_currentPathPoint < _pathPoints.Length - 1) {
			float currentPathDistance = Vector3.Distance (_pathPoints [_currentPathPoint], _pathPoints [_currentPathPoint + 1]);
			// This is the share of the current segment covered this frame: speed 10, delta time
			// 0.1 and a length of 4 give 0.25.
			float pathDelta = speed * GameTime.DeltaTime / currentPathDistance;

			_currentPathPointFactor += pathDelta;

			// This is the distance past the segment end: a factor of 1.1 on a length of 4 leaves
			// 0.4 to carry over.
			float overFlowingDistance = currentPathDistance * (_currentPathPointFactor - 1);
			if (overFlowingDistance > 0) {
				//Move to the next path and apply to it the remaining distance
				if (_currentPathPoint + 1 < _pathPoints.Length - 1) {
					_currentPathPoint += 1;
				} else if (_loop) {
					// On a loop the overflow stays positive, so the block below measures the
					// fraction against the first segment.
					_currentPathPoint = 0;
					_currentPathPointFactor = 0;
				} else {
					overFlowingDistance = 0;
					_currentPathPointFactor = 1;	
				}
			
				// Carries the leftover distance into the new segment as a fraction of its length; at the end of a
				// route that does not loop there is none, and the factor stays at the end.
				if (overFlowingDistance > 0) {
					pathDelta = overFlowingDistance / Vector3.Distance (_pathPoints [_currentPathPoint], _pathPoints [_currentPathPoint + 1]);
					_currentPathPointFactor = pathDelta;
				}
			}
			_currentTargetPosition = Vector3.Lerp (_pathPoints [_currentPathPoint], _pathPoints [_currentPathPoint + 1], _currentPathPointFactor);
		}
			
		// The offset is not normalized, so the resulting velocity grows with the distance to the
		// target point.
		Vector3 targetHeading = _currentTargetPosition - transform.position;
		// Vector3.Lerp clamps its factor to 0–1, so a large damping or frame time snaps the
		// heading to the target.
		_currentHeading = Vector3.Lerp (_currentHeading, targetHeading, _headingDamping * GameTime.DeltaTime);
		_rigidbody.velocity = (_currentHeading * speed) * _moveDamping;

		transform.LookAt (transform.position + _currentHeading);

		// With 4 points per segment, path point 9 and a factor of 0.5 give control index 2, depth
		// 1.5 and a blend factor of 0.375.
		int currentControlPointIndex = Mathf.FloorToInt ((_currentPathPoint / _pointsPerSegment));
		float currentControlDepth = _currentPathPointFactor + (_currentPathPoint % _pointsPerSegment);
		float currentControlPointLerpFactor = currentControlDepth / _pointsPerSegment;

		// The last control point has no successor, so roll and speed stop changing once the object
		// passes it.
		if (currentControlPointIndex < _controlPoints.Length - 1) {
			Vector3 angles = transform.localEulerAngles;
			angles.z = Mathf.LerpAngle (_controlPoints [currentControlPointIndex].Angle, _controlPoints [currentControlPointIndex + 1].Angle, currentControlPointLerpFactor);
			transform.localEulerAngles = angles;

			_currentSpeed = _moveSpeed * (Mathf.Lerp (_controlPoints [currentControlPointIndex].SpeedFactor, _controlPoints [currentControlPointIndex + 1].SpeedFactor, currentControlPointLerpFactor));
		}
	}
		
	public void Pause(){
		_savedVelocity = _rigidbody.velocity;
		_savedAngularVelocity = _rigidbody.angularVelocity;

		// Going kinematic holds the body still, and Update is skipped while paused.
		_rigidbody.isKinematic = true;
		_paused = true;
	}

	public void Resume(){
		_rigidbody.isKinematic = false;
		// VelocityChange applies the saved velocities directly, without regard to mass.
		_rigidbody.AddForce (_savedVelocity, ForceMode.VelocityChange);
		_rigidbody.AddTorque (_savedAngularVelocity, ForceMode.VelocityChange);

		_paused = false;
	}

	public void OnDrawGizmos(){
		// Shows the point the object is currently steering toward.
		Gizmos.DrawSphere (_currentTargetPosition, 0.5f);
	}

}
