/*
 * Asset describing a world area split into a grid of regions. It holds the overall Bounds, the
 * RegionsX by RegionsZ cell counts, and a Regions list in which each region has its own bounds and
 * the elements placed in it. Each element records an object with a position and rotation, plus a
 * runtime Instance slot. SpaceSubdivisionNavigator reads Regions in row-major order by X, so the
 * region at column x and row z must sit at index z * RegionsX + x.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpaceSubdivisionData : ScriptableObject
{
    [System.Serializable]
    public class SubdivisionElement
    {
        [SerializeField]
        UnityEngine.Object _object;
        [SerializeField]
        Vector3 _position;
        [SerializeField]
        Quaternion _rotation;
        public SubdivisionElement(UnityEngine.Object obj, Vector3 position, Quaternion rotation)
        {
            _object = obj;
            _position = position;
            _rotation = rotation;
        }

        public UnityEngine.Object Object
        {
            get { return _object; }
        }
        public Vector3 Position
        {
            get { return _position; }
        }
        public Quaternion Rotation
        {
            get { return _rotation; }
        }
        /// <summary>
        /// This auto-property is not serialized like the other members, so an assigned instance is
        /// not saved with the asset.
        /// </summary>
        public GameObject Instance
        {
            get;
            set;
        }
    }

    [System.Serializable]
    public class SubdivisionRegion
    {
        [SerializeField]
        Bounds _bounds;
        [SerializeField]
        List<SubdivisionElement> _elements;
        /// <summary>
        /// A region built here has null Elements until the setter assigns a list.
        /// </summary>
        public SubdivisionRegion(Bounds bounds)
        {
            _bounds = bounds;
        }
        public Bounds Bounds
        {
            get { return _bounds; }
        }
        public List<SubdivisionElement> Elements
        {
            get { return _elements; }
            set { _elements = value; }
        }
    }

    //Private
    [SerializeField, HideInInspector]
    int _timeStamp;
    [SerializeField]
    Bounds _bounds;
    [SerializeField]
    int _regionsX;
    [SerializeField]
    int _regionsZ;
    [SerializeField]
    List<SubdivisionRegion> _regions;
    //Public
    public int TimeStamp
    {
        get { return _timeStamp; }
        set { _timeStamp = value; }
    }
    public List<SubdivisionRegion> Regions
    {
        get { return _regions; }
        set { _regions = value; }
    }
    public Bounds Bounds
    {
        get { return _bounds; }
        set { _bounds = value; }
    }
    public int RegionsX
    {
        get { return _regionsX; }
        set { _regionsX = value; }
    }
    public int RegionsZ
    {
        get { return _regionsZ; }
        set { _regionsZ = value; }
    }
}
