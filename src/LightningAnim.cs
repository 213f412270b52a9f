/*
 * Flashes lightning by setting a global shader brightness after a random delay, holding it for a
 * random blink time, then resetting it to zero and rolling new times.
 */
using UnityEngine;

public class LightningAnim : MonoBehaviour {

    [SerializeField] float _minDelay = 0.5f;
    [SerializeField] float _maxDelay = 3f;

    [SerializeField] float _minBlink = 0.05f;
    [SerializeField] float _maxBlink = 0.1f;

    [SerializeField] float _lightIntensity = 0.5f;

    float _currentTime;
    float _delay;
    float _blink;

	void Start () {
        CalculateDelay();
	}
	
    void CalculateDelay()
    {
        _delay = Random.Range(_minDelay, _maxDelay);
        _blink = Random.Range(_minBlink, _maxBlink);

        _currentTime = 0f;
    }

	void Update () {
	    _currentTime += Time.deltaTime;

        // _currentTime keeps growing during the blink, so this branch stays true while _blink
        // counts down to zero.
        if (_currentTime > _delay)
        {
            Shader.SetGlobalFloat("_Brightness", _lightIntensity);

            _blink -= Time.deltaTime;

            if (_blink <= 0f)
            {
                Shader.SetGlobalFloat("_Brightness", 0f);
                CalculateDelay();
            }
        }
	}
}
