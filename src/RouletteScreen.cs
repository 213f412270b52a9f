/*
 * Runs a discount roulette: a wheel spins until the player stops it, eases to rest inside one of
 * four prize windows, blinks that prize's texture and then opens the discount store with the won
 * discount. Update drives a state machine held in _spinning, where -1 is idle, 0 spins at full
 * speed, 1 waits for the wheel to enter a window, 2 decelerates and 3 shows the prize. StopButton
 * and the space key advance it. rouletteSound plays a click each time the wheel passes a division
 * angle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RouletteScreen : UIScreen
{

    [SerializeField]
    Transform _roulette;
    [SerializeField]
    UITexture[] _roulettet;
    [SerializeField]
    DiscountStoreScreen _rouletteDiscountStore;
    [SerializeField]
    UILabel _buttonText;
    [SerializeField]
    UIButton _button;
    [SerializeField] AudioSource _rouletteSource;
    [SerializeField] AudioClip _rouletteClip;

    TopBarController _topBarController;

    const float spintopspeed = -300f;

    #region Public Methods

    public Action EventScreenClosed;

    void Awake()
    {
        _topBarController = FindObjectOfType<TopBarController>();
    }

    public override void Show()
    {
        // Activating first runs OnEnable, which resets the state to idle and hides every prize
        // texture.
        gameObject.SetActive(true);
        base.Show();
    }

    private float zRotation;

    private float spinspeed;

    private int _spinning = -1;
    /// <summary>
    /// Angles in degrees, compared with the wheel's z rotation; the pairs (0,1), (2,3), (4,5) and
    /// (6,7) bound the four prize windows.
    /// </summary>
    int[] spots = new int[] { 73, 106, 144, 177, 252, 284, 323, 357 };
    int[] divisions = new int[] { 360, 34, 71, 107, 143, 178, 215, 250, 287, 322 };

    private int soundPointer;
    private int prizeIndex;

    bool _d40 = true;

    void OnEnable()
    {
        _button.gameObject.SetActive(true);
        _rouletteSource.pitch = 1;
        _rouletteSource.Play();
        _spinning = -1;
        _topBarController.ShowCoins(false);
        foreach (var texture in _roulettet)
            texture.gameObject.SetActive(false);
    }

    private void StopSpin()
    {
        // Hands over to deceleration only when the angle is at least 8 degrees inside a window,
        // for example between 81 and 98 for the first one; until then the wheel keeps turning at
        // full speed.
        if (_roulette.transform.rotation.eulerAngles.z > (spots[0] + 8))
            if (_roulette.transform.rotation.eulerAngles.z < (spots[1] - 8))
            {
                _spinning = 2;
                return;
            }
        if (_roulette.transform.rotation.eulerAngles.z > (spots[2] + 8))
            if (_roulette.transform.rotation.eulerAngles.z < (spots[3] - 8))
            {
                _spinning = 2;
                return;
            }
        if (_roulette.transform.rotation.eulerAngles.z > (spots[4] + 8))
            if (_roulette.transform.rotation.eulerAngles.z < (spots[5] - 8))
            {
                _spinning = 2;
                return;
            }
        if (_roulette.transform.rotation.eulerAngles.z > (spots[6] + 8))
            if (_roulette.transform.rotation.eulerAngles.z < (spots[7] - 8))
            {
                _spinning = 2;
                return;
            }
        _roulette.transform.Rotate(Vector3.forward, spintopspeed * Time.deltaTime);
    }

    private void SpinStop()
    {
        if (spinspeed < 0)
        {
            // Adds about 125 degrees per second to the negative speed, so from -300 the wheel
            // stops in about 2.4 seconds after turning about 300² / 250 = 360 degrees, which
            // brings it to rest near the angle where StopSpin handed over.
            spinspeed -= Time.deltaTime * -124.99999f;
            // Pitch falls by half a unit per second, so the roulette sound slows down with the
            // wheel.
            if (_rouletteSource.pitch > 0) _rouletteSource.pitch -= (Time.deltaTime / 2);
            _roulette.transform.Rotate(Vector3.forward, spinspeed * Time.deltaTime);
        }
        else
        {
            if (_roulette.transform.rotation.eulerAngles.z > (spots[0]))
                if (_roulette.transform.rotation.eulerAngles.z < (spots[1]))
                {
                    prizeIndex = 0;
                    // The windows set _d40 to false, true, false and true in turn; blink passes it
                    // to setDiscount when it finishes.
                    _d40 = false;
                    StartCoroutine("blink");
                    _roulettet[0].gameObject.SetActive(true);
                    _spinning = 3;
                    return;
                }
            if (_roulette.transform.rotation.eulerAngles.z > (spots[2]))
                if (_roulette.transform.rotation.eulerAngles.z < (spots[3]))
                {
                    prizeIndex = 1;
                    _d40 = true;
                    StartCoroutine("blink");
                    _spinning = 3;
                    return;
                }
            if (_roulette.transform.rotation.eulerAngles.z > (spots[4]))
                if (_roulette.transform.rotation.eulerAngles.z < (spots[5]))
                {
                    prizeIndex = 2;
                    _d40 = false;
                    StartCoroutine("blink");
                    _spinning = 3;
                    return;
                }
            if (_roulette.transform.rotation.eulerAngles.z > (spots[6]))
                if (_roulette.transform.rotation.eulerAngles.z < (spots[7]))
                {
                    prizeIndex = 3;
                    _d40 = true;
                    StartCoroutine("blink");
                    _spinning = 3;
                    return;
                }
        }
    }

    private void rouletteSound()
    {
        if (soundPointer != 0)
        {

            // The wheel turns toward lower angles, so clicks come as z drops below 322, 287 and so
            // on down to 34, with soundPointer counting down from 9.
            if (_roulette.transform.rotation.eulerAngles.z < (divisions[soundPointer]))
            {

                AudioSource.PlayClipAtPoint(_rouletteClip, Vector3.zero);
                soundPointer--;
            }
        }
        else if (soundPointer == 0)
        {
            // At pointer 0 it waits for z to wrap from near 0 to above 180, then clicks and
            // restarts at 9.
            if (_roulette.transform.rotation.eulerAngles.z > (180))
            {

                AudioSource.PlayClipAtPoint(_rouletteClip, Vector3.zero);
                soundPointer = 9;
            }
        }
    }

    /// <summary>
    /// Shows the prize texture four times for 0.3 seconds each, about 2.1 seconds in all, then
    /// hands the discount to the store screen and hides this screen.
    /// </summary>
    IEnumerator blink() {
        _roulettet[prizeIndex].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        _roulettet[prizeIndex].gameObject.SetActive(false);

        yield return new WaitForSeconds(0.3f);
        _roulettet[prizeIndex].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        _roulettet[prizeIndex].gameObject.SetActive(false);

        yield return new WaitForSeconds(0.3f);
        _roulettet[prizeIndex].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        _roulettet[prizeIndex].gameObject.SetActive(false);

        yield return new WaitForSeconds(0.3f);
        _roulettet[prizeIndex].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        
        _rouletteDiscountStore.setDiscount(_d40);
        _rouletteDiscountStore.gameObject.SetActive(true);
        gameObject.SetActive(false);
    }


    /// <summary>
    /// The first press starts the spin and relabels the button, and the second press hides the
    /// button and moves to state 1; other states ignore the button.
    /// </summary>
    public void StopButton()
    {
        switch (_spinning)
        {
            case -1:
                _spinning = 0;
                _rouletteSource.pitch = 1;
                _buttonText.text = Localization.Get("LotteryStopLabel");
                break;
            case 0:
                _button.gameObject.SetActive(false);
                spinspeed = spintopspeed;
                _spinning = 1;
                break;
        }
    }

    void Update()
    {
        switch (_spinning)
        {
            case -2: Debug.Log(_roulette.transform.rotation.eulerAngles.z);
                break;
            // Holding the pitch at 0 keeps the source from advancing while idle; StopButton
            // restores it to 1.
            case -1: _rouletteSource.pitch = 0;
                break;
            case 0:
                rouletteSound();
                _roulette.transform.Rotate(Vector3.forward, spintopspeed * Time.deltaTime);
                // The space key does what the second button press does, without hiding the button.
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    spinspeed = spintopspeed;
                    _spinning = 1;
                }
                break;
            case 1:
                StopSpin();
                rouletteSound();
                break;
            case 2:
                SpinStop();
                rouletteSound();
                // Space in states 2 and 3 clears the prize textures and spins again at full speed.
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    foreach (var texture in _roulettet)
                        texture.gameObject.SetActive(false);
                    _spinning = 0;
                }
                break;
            case 3:
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    // StopCoroutine with a name only stops coroutines started with that name,
                    // which is how blink was started.
                    StopCoroutine("blink");
                    foreach (var texture in _roulettet)
                        texture.gameObject.SetActive(false);
                    _spinning = 0;
                }
                break;
        }
    }

    #endregion
}
