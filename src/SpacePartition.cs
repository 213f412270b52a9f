/*
 * Component that also runs in edit mode. It holds a SpaceSubdivisionData reference plus inspector
 * flags for displaying the grid, regions and elements, and exposes only the data, through
 * SubdivisionData.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class SpacePartition : MonoBehaviour
{
    //Private
    [SerializeField]
    SpaceSubdivisionData _subdivisionData;

    [SerializeField]
    bool _displayAllElements = false;
    [SerializeField]
    bool _displayGrid = false;
    [SerializeField]
    bool _displayReqionGrid = false;
    [SerializeField]
    bool _calculateElementBoundBox = false;
    [SerializeField]
    int _viewRegions = 2;
    [SerializeField]
    float _gizmoSize = 20;


	//Public
    public SpaceSubdivisionData SubdivisionData
    {
        get { return _subdivisionData; }
    }
}
