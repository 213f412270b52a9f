/*
 * Moves this object under a new parent. When no tag is set, it goes straight under the assigned
 * transform. Otherwise it goes under the first object found with the tag, and the search repeats
 * each frame until such an object exists.
 */
using UnityEngine;

public class Reparent : MonoBehaviour
{
    [SerializeField]
    Transform _newParent;
    [SerializeField]
    string _newParentTag;
    bool _alreadySet;

    void Update()
    {
        if (_alreadySet)
        {
            return;
        }

        if (string.IsNullOrEmpty(_newParentTag))
        {
            transform.parent = _newParent;
            _alreadySet = true;
        }
        else
        {
            var search = GameObject.FindWithTag(_newParentTag);
            if (search)
            {
                transform.parent = search.transform;
                _alreadySet = true;
            }
        }
    }
}
