/*
 * Sets float or color properties on material assets from a list of inspector entries, once at
 * Start and again on demand from the component's context menu. Because it also runs in edit mode,
 * the changes show in the editor without entering play mode.
 */
using System;
using UnityEngine;

[ExecuteInEditMode()]
public class ChangeMaterial : MonoBehaviour
{
    [SerializeField] 
    private MaterialSetting[] _settings;
    
    private void Start()
    {
        Apply();
    }

    [ContextMenu("Apply")]
    private void Apply()
    {
        foreach (MaterialSetting setting in _settings)
        {
            setting.Apply();
        }
    }

    [Serializable]
    public class MaterialSetting
    {
        public enum ParamType
        {
            FloatType,
            ColorType
        }

        [SerializeField] 
        private Material _material;

        [SerializeField] 
        private string _param;

        [SerializeField] 
        private ParamType _paramType;

        [SerializeField] 
        private float _floatValue;

        [SerializeField] 
        private Color _colorValue = Color.white;

        /// <summary>
        /// Writes to the referenced Material itself, so every renderer sharing that material sees
        /// the change; the enum picks which stored value is used, and the other one is ignored.
        /// </summary>
        public void Apply()
        {
            switch (_paramType)
            {
                case ParamType.ColorType:
                    _material.SetColor(_param, _colorValue);
                    break;
                case ParamType.FloatType:
                    _material.SetFloat(_param, _floatValue);
                    break;
            }
        }
    }
}
