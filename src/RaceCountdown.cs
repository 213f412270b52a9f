/*
 * Shows a countdown on a label. StartCountdown sets the range and fades the panel in, and each
 * OnTweenEnd call steps one number toward the target, replays the label tweens and schedules a
 * beep. When the target is shown, CountdownEnded fires, and the next OnTweenEnd fades the panel
 * out and deactivates the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Framework;

public class RaceCountdown : MonoBehaviour
{

    [SerializeField] UILabel _label;

    [SerializeField] Framework.AudioClipInfo beep1;
    [SerializeField] Framework.AudioClipInfo beep2;

    /// <summary>
    /// Fires when countdown reaches zero.
    /// </summary>
    public event Action CountdownEnded;

    uint _from;
    uint _to;

    uint _currentNumber;
    List<UITweener> _tweens;
    UITweener _mainAlpha;

    bool _end;

    public void StartCountdown(uint from, uint to)
    {
        _label.color = Color.white;
        _tweens = new List<UITweener>(_label.gameObject.GetComponents<UITweener>());
        _mainAlpha = GetComponent<UITweener>();
        _to = to;
        _from = from;
        _currentNumber = _from;
        _end = false;

        _mainAlpha.PlayForward();

        UpdateLabel();

        PlayTweens();

        // Invoked by name, so renaming PlayBeep breaks this without any compile error.
        Invoke("PlayBeep", 0.4f);

    }

    void UpdateLabel()
    {
        if (_currentNumber == _to)
        {
            _label.text = Localization.Get("RaceStartLabel");
            _label.color = new Color(65f / 255f, 206f/255f, 102f/255f);
        }
        else
        {
            _label.text = _currentNumber.ToString();    
        }
    }

    public void OnTweenEnd()
    {

        if (_end)
        {
            _mainAlpha.PlayReverse();
            gameObject.SetActive(false);
        }
        else
        {
            PlayTweens();
            Invoke("PlayBeep", 0.4f);
        }

        // For 3 to 0 the label reads 3, 2, 1 and then the start label; the beep scheduled on that
        // last step runs after _end is set, so it plays beep1.
        if (_from > _to)
        {
            _currentNumber -- ;
        }
        else
        {
            _currentNumber ++ ;
        }
        UpdateLabel();

        if (_currentNumber == _to)
        {
            _end = true;
            if (CountdownEnded != null)
            {
                CountdownEnded();
            }
        }
    }

    void PlayTweens()
    {
        foreach (var tweener in _tweens)
        {
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }
    }

    void PlayBeep()
    {
        var audio = GetComponent<AudioSource>();
        if (_end) audio.PlayOneShot(beep1);
        else audio.PlayOneShot(beep2);

    }
}
