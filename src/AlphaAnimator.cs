/*
 * Fades the alpha of this object's materials and its children's through three phases: an enter
 * fade on enable, an optional repeating loop, and an exit fade that ends by deactivating or
 * destroying the object. Start collects the renderers whose material has the configured colour
 * property and records each one's starting alpha. Update then multiplies those recorded alphas by
 * a value read from the current phase's curve, whose input advances by the phase's speed times
 * deltaTime. Disable and Destroy switch into the exit phase, or act at once when that phase is
 * turned off.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlphaAnimator : MonoBehaviour
{
    [System.Serializable]
    public class State
    {
        public bool enable;
        public AnimationCurve curve;
        public float speed;
        [Range(0, 1)]
        public float alpha1, alpha2;
    }

    [SerializeField]
    State _onEnable;
    [SerializeField]
    State _onLoop;
    [SerializeField]
    State _onDisable;

    [SerializeField]
    string shaderColorParamName;
    /// <summary>
    /// The state is also -1 when no phase is enabled, and Update treats that as no animation.
    /// </summary>
    int _currentState = 0; //0 = onEnable, 1 = onLoop, 2 = onDisable

    float _time = 0;

    /// <summary>
    /// Holds one entry per renderer, in the same order. SetAlpha scales these recorded values
    /// rather than the current alpha, so repeated calls do not compound.
    /// </summary>
    float[] alphaBkps = null;
    bool toDestroy = false;

    List<Renderer> renderers = new List<Renderer>();

    void Start()
    {
        GetRenderers();
        if (!_onEnable.enable && _onLoop.enable)
        {
            _currentState = 1;
        }
    }

    void GetRenderers()
    {
        renderers.Clear();

        //get the renderer for me
        var thisRender = GetComponent<Renderer>();
        if (thisRender && thisRender.material.HasProperty(shaderColorParamName))
        {
            renderers.Add(thisRender);
        }

        //get all my children renderers
        var children = GetComponentsInChildren<Renderer>();
        foreach (var child in children)
        {
            if (child && child.material.HasProperty(shaderColorParamName))
            {
                renderers.Add(child);
            }
        }

        //backup alpha
        alphaBkps = new float[renderers.Count];
        for (int i = 0; i < renderers.Count; i++)
        {
            alphaBkps[i] = renderers[i].material.GetColor(shaderColorParamName).a;
        }
    }

    void OnEnable()
    {
        if (_onEnable.enable)
        {
            _currentState = 0;
        }
        else if (_onLoop.enable)
        {
            _currentState = 1;
        }
        else
        {
            // -1 matches no case in Update, so the recorded alphas are applied at factor 1 every
            // frame.
            _currentState = -1;
        }

        _time = 0;

        // Applies the first frame of the chosen phase at once. On the very first enable this runs
        // before Start has filled alphaBkps, so Update returns without changing anything.
        Update();
    }

    void OnDisable()
    {
        // Restores every renderer to its recorded alpha and resets to the enter phase, so the next
        // enable starts from the original look.
        _time = 0;
        _currentState = 0;
        SetAlpha(1);
    }

    void SetAlpha(float alpha)
    {
        for (int i = 0; i < renderers.Count; i++)
        {
            if (!renderers[i])
                continue;

            var col = renderers[i].material.GetColor(shaderColorParamName);
            renderers[i].material.SetColor(shaderColorParamName, new Color(col.r, col.g, col.b, alphaBkps[i] * alpha));
        }
    }

    void Update()
    {
        if (alphaBkps == null)
        {
            return;
        }

        float newAlpha = 1;
        switch (_currentState)
        {
            //=========================================================================
            case 0: //onEnable
                //control time
                var slide0 = _onEnable.curve.Evaluate(Mathf.Clamp01(_time));
                // The curve output picks a point between alpha1 and alpha2. With alpha1 0, alpha2
                // 1 and a curve value of 0.25, the factor is 0.25.
                newAlpha = Mathf.Lerp(_onEnable.alpha1, _onEnable.alpha2, slide0);

                //transition to next state if _time bigger than 1
                if (_time > 1 && _onLoop.enable)
                {
                    _currentState = 1;
                    _time = 0;
                }
                else
                {
                    // This branch also runs when the loop phase is off. _time then keeps rising
                    // past 1, and the clamped curve holds the final enter alpha.
                    _time += _onEnable.speed * Time.deltaTime;
                }
                break;

            //=========================================================================
            case 1: //onLoop
                //control time
                var slide1 = _onLoop.curve.Evaluate(Mathf.Clamp01(_time));
                newAlpha = Mathf.Lerp(_onLoop.alpha1, _onLoop.alpha2, slide1);
                _time += _onLoop.speed * Time.deltaTime;
                // Wraps the loop in both directions. A positive speed restarts at 0 after passing
                // 1, and a negative speed jumps back to 1 after dropping below 0, so the curve
                // repeats like a sawtooth.
                if (_time > 1)
                {
                    _time = 0;
                }
                if (_time < 0)
                {
                    _time = 1;
                }
                break;

            //=========================================================================
            case 2: //onDisable
                //control time
                var slide2 = _onDisable.curve.Evaluate(Mathf.Clamp01(_time));
                newAlpha = Mathf.Lerp(_onDisable.alpha1, _onDisable.alpha2, slide2);
                _time += _onDisable.speed * Time.deltaTime;

                //disable gameobject when time '> 1'
                if (_time > 1)
                {
                    // Destroy() sets toDestroy and Disable() clears it.
                    if (toDestroy)
                    {
                        Destroy(gameObject);
                    }
                    else
                    {
                        // Deactivating triggers OnDisable, which restores the recorded alphas and
                        // resets the phase.
                        gameObject.SetActive(false);
                    }
                }

                break;
        }

        SetAlpha(newAlpha);
    }

    public void Disable()
    {
        if (_onDisable.enable)
        {
            _currentState = 2;
            _time = 0;
            toDestroy = false;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Works like Disable but ends in destruction. The Destroy(gameObject) calls in this class take
    /// an argument, so they resolve to Object.Destroy and not to this method.
    /// </summary>
    public void Destroy()
    {
        if (_onDisable.enable)
        {
            _currentState = 2;
            _time = 0;
            toDestroy = true;
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
