/*
 * Sets the attached camera's viewport to the normalized safe area each time the component is
 * enabled.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SafeAreaAdapter : MonoBehaviour
{
    Camera targetCamera;

    void Awake()
    {
        targetCamera = GetComponent<Camera>();
    }

    private void OnEnable()
    {
        targetCamera.rect = SafeAreaImporter.GetRect();
    }
}
