/*
 * Replaces the material on every renderer tagged WaterNear or WaterFar with the assigned one, once
 * on the first level load after Awake or on demand from the context menu.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeWaterMaterialSettings : MonoBehaviour
{ 
    [SerializeField]
    private Material _waterNear;
    [SerializeField]
    private Material _waterFar;
    
    private void Awake()
    {
        App.LevelLoaded += HandleLevelLoaded;
    }

    void HandleLevelLoaded(string name, int number)
    {
        // Unsubscribing before applying makes this a one-shot handler, so later level loads leave
        // the materials as they are.
        App.LevelLoaded -= HandleLevelLoaded;
        Apply();
    }

    [ContextMenu("Apply")]
    private void Apply()
    {
        ChangeMaterial("WaterNear", _waterNear);
        ChangeMaterial("WaterFar", _waterFar);
    }
    
    private void ChangeMaterial(string tag, Material newMaterial)
    {
        GameObject[] objects = GameObject.FindGameObjectsWithTag(tag);

        foreach (GameObject go in objects)
        {
            // Tagged objects without a Renderer are skipped.
            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.material = newMaterial;
            }
        }
    }
}
