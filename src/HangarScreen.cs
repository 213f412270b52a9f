/*
 * Hangar screen that on Awake always shows the Android object and hides the iOS one.
 */
using UnityEngine;

public class HangarScreen : UIScreen
{
    [SerializeField]
    private GameObject _ios;
    [SerializeField]
    private GameObject _android;

    void Awake()
    {
        _android.SetActive(true);
        _ios.SetActive(false);
    }

}
