/*
 * Drives a global shader time value from 0 to 1 that loops.
 */
using UnityEngine;

public class WaterAnim : MonoBehaviour {

    [SerializeField]
    float _speed = 0.002f;

    float _currentTime;

	void Update () {

        _currentTime += Time.deltaTime * _speed;

        // At the default speed of 0.002 per second, it wraps about every 500 seconds.
        if (_currentTime > 1f)
        {
            _currentTime = 0f;
        }

        Shader.SetGlobalFloat("_TimeInput", _currentTime);
    }
}
