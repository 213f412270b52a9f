/*
 * Component whose Start and Update methods are empty, so it has no effect.
 */
using UnityEngine;

public class AlignWithLight : MonoBehaviour
{
    void Start()
    {
    
    }

    void Update()
    {
    
    }
}
