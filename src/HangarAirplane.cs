/*
 * Holds inspector-set handling stats and a camera distance range for an airplane shown in the
 * hangar. They are exposed as read-only properties, so readers get the serialized values
 * unchanged.
 */
using UnityEngine;

public class HangarAirplane : MonoBehaviour
{
    [SerializeField] 
    private float _maxSpeed;

    [SerializeField] 
    private float _handling;

    [SerializeField]
    private float _weight;

    [SerializeField]
    private float _cameraDistanceMin = 10f;

    [SerializeField]
    private float _cameraDistanceMax = 20f;

    public float CameraDistanceMin
    {
        get
        {
            return _cameraDistanceMin;
        }
    }

    public float CameraDistanceMax
    {
        get
        {
            return _cameraDistanceMax;
        }
    }

    public float MaxSpeed
    {
        get
        {
            return _maxSpeed;
        }
    }

    public float Handling
    {
        get
        {
            return _handling;
        }
    }

    public float Weight
    {
        get
        {
            return _weight;
        }
    }
}
