/*
 * Breaks an object into physics debris when it is enabled and puts the pieces back for reuse.
 * OnEnable records each child rigidbody's local pose, then unparents the pieces and launches them
 * or carries over the parent's velocity. RestoreBodies reparents them, restores those poses and
 * deactivates the object. The pose arrays have one extra last slot for the optional effect
 * transform. The pool calls PoolReset, which does nothing until OnEnable has filled _bodies.
 */
using UnityEngine;
using BRIBEVEL.Core;
using System;
using Framework;

public class Exploder : MonoBehaviour, GameObjectPool.IPoolable {

    /// <summary>
    /// Base velocity change in this object's local space, added to every launched piece.
    /// </summary>
    [SerializeField]
    private Vector3 _explosionDirection;

    /// <summary>
    /// Per-axis scale for a random value in [-1, 1] that is added to _explosionDirection.
    /// </summary>
    [SerializeField]
    private Vector3 _directionRandomness;

    [SerializeField]
    private float _duration;

    /// <summary>
    /// Per-axis scale for a random value in [-1, 1], applied as angular velocity change.
    /// </summary>
    [SerializeField]
    private Vector3 _rotationRandomness;

    /// <summary>
    /// Chance that a piece is launched; otherwise it is hidden and stays parented.
    /// </summary>
    [SerializeField]
    [Range(0f,1f)]
    private float _showChance;

    /// <summary>
    /// When set, pieces take the parent's velocity and are simply detached, with no force or
    /// torque.
    /// </summary>
    [SerializeField]
    private bool _toFollowAirplaneDirection;

    [SerializeField]
    private Rigidbody _planeBody;

    Rigidbody[] _bodies;

    Vector3[] _bodiesInitialPosition;
    Quaternion[] _bodiesInitialRotation;

    private GameObjectPool _pool;

    [SerializeField]
    Transform _effectTransform;

    void OnEnable()
    {
        // The parent must have a Rigidbody when _toFollowAirplaneDirection is set, because its
        // velocity is read below.
        Rigidbody planeBody = transform.parent.GetComponent<Rigidbody>();

        _bodies = GetComponentsInChildren<Rigidbody>();
        // One extra slot so that the last index holds _effectTransform's pose.
        _bodiesInitialPosition = new Vector3[_bodies.Length + 1];
        _bodiesInitialRotation = new Quaternion[_bodies.Length + 1];

        for (int i = 0; i < _bodies.Length; i++)
        {
            _bodiesInitialPosition[i] = _bodies[i].transform.localPosition;
            _bodiesInitialRotation[i] = _bodies[i].transform.localRotation;

            if (_toFollowAirplaneDirection)
            {
                _bodies[i].velocity = planeBody.velocity;
                _bodies[i].transform.parent = null;
            }
            else
            {
                // Random.value is in [0, 1], so a _showChance of 0.3 launches about 30% of the
                // pieces.
                if (UnityEngine.Random.value > _showChance)
                {
                    _bodies[i].gameObject.SetActive(false);
                }
                else
                {
                    Rigidbody body = _bodies[i];

                    Vector3 randomUnit;
                    if (_toFollowAirplaneDirection)
                        randomUnit = new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f) + _planeBody.velocity.x, UnityEngine.Random.Range(-0.1f, 0.1f) + _planeBody.velocity.y, UnityEngine.Random.Range(-0.1f, 0.1f) + _planeBody.velocity.z);
                    else
                        randomUnit = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));

                    // Example: randomness (2,0,2) and random (0.5,-1,-0.25) give (1,0,-0.5); added
                    // to a direction of (0,5,0) this gives (1,5,-0.5).
                    Vector3 rndDir = new Vector3(randomUnit.x * _directionRandomness.x, randomUnit.y * _directionRandomness.y, randomUnit.z * _directionRandomness.z);
                    Vector3 direction = _explosionDirection + rndDir;
                    // VelocityChange ignores mass, so every piece gets the same speed change
                    // whatever its weight.
                    body.AddForce(transform.TransformDirection(direction), ForceMode.VelocityChange);

                    Vector3 randomUnitRot;
                    if (_toFollowAirplaneDirection)
                        randomUnitRot = new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f) + _planeBody.angularVelocity.x, UnityEngine.Random.Range(-0.1f, 0.1f) + _planeBody.angularVelocity.y, UnityEngine.Random.Range(-0.1f, 0.1f) + _planeBody.angularVelocity.z);
                    else
                        randomUnitRot = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));

                    body.AddTorque(new Vector3(randomUnitRot.x * _rotationRandomness.x, randomUnitRot.y * _rotationRandomness.y, randomUnitRot.z * _rotationRandomness.z), ForceMode.VelocityChange);

                    // Detached so that later motion of this object no longer drags the piece.
                    body.transform.parent = null;
                }
            }
        }

        if (_effectTransform)
        {
            _bodiesInitialPosition[_bodiesInitialPosition.Length - 1] = _effectTransform.localPosition;
            _bodiesInitialRotation[_bodiesInitialRotation.Length - 1] = _effectTransform.localRotation;

            _effectTransform.parent = null;
            // Points the effect along -90 degrees on X and sets it just above ground height at its
            // current X and Z.
            _effectTransform.eulerAngles = new Vector3(-90,0 ,0);
            _effectTransform.position= new Vector3(_effectTransform.position.x, 0.01f, _effectTransform.position.z);
            // Clear, Stop, then Play (children included) restarts the particles from empty on each
            // reuse.
            _effectTransform.GetComponent<ParticleSystem>().Clear(true);
            _effectTransform.GetComponent<ParticleSystem>().Stop(true);
            _effectTransform.GetComponent<ParticleSystem>().Play(true);            
        }
    }

    public void RestoreBodies()
    {
        if (_bodies == null)
            return;

        for (int i = 0; i < _bodies.Length; i++)
        {
            Rigidbody body = _bodies[i];
            body.velocity = Vector3.zero;
            body.transform.parent = transform;
            body.transform.localPosition = _bodiesInitialPosition[i];
            body.transform.localRotation = _bodiesInitialRotation[i];
            // Reactivates pieces that the show-chance roll hid.
            body.gameObject.SetActive(true);
        }

        if (_effectTransform)
        {
            _effectTransform.parent = transform;
            _effectTransform.localPosition = _bodiesInitialPosition[_bodiesInitialPosition.Length - 1];
            _effectTransform.localRotation = _bodiesInitialRotation[_bodiesInitialRotation.Length -1];
        }

        // Deactivating here means the next enable runs OnEnable again and explodes once more.
        gameObject.SetActive(false);
    }

    #region IPoolable

    /// <summary>
    /// Uses the assigned pool if there is one, otherwise the default manager.
    /// </summary>
    private IUnityObjectManager ObjectManager => _pool ?? UnityObjectManager.Default;

    public void PoolReset(GameObject original)
    {
        if (_bodies == null)
            return;

        // Cancels any pending Invoke calls on this component before the pieces are restored.
        CancelInvoke();
        RestoreBodies();
    }

    public GameObjectPool Pool { set { _pool = value; }  }

    #endregion
}
