/*
 * Switches one panel between a processing state, with the animation and label shown and the
 * message hidden, and a message state, with the animation and label hidden and the text shown.
 * CloseMessage hides the whole object. ShowIapMessage does not activate the root object itself, so
 * the message appears only if the root is already active, as it is after ShowProcessing.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class IapProcessing : MonoBehaviour
{
    [SerializeField]
    private UILabel _purchaseMessage;
    [SerializeField]
    private UILabel _processingLabel;
    [SerializeField]
    private GameObject _processAnimation;
    
    public void ShowProcessing() 
    {
        gameObject.SetActive(true);
        _processAnimation.SetActive(true);
        _processingLabel.gameObject.SetActive(true);
        _purchaseMessage.gameObject.SetActive(false);
    }
    
    public void ShowIapMessage(string message) 
    {
        _processAnimation.SetActive(false);
        _processingLabel.gameObject.SetActive(false);
        _purchaseMessage.gameObject.SetActive(true);
        // The text is shown upper-cased; a null message throws here, after the other elements have
        // already been switched.
        _purchaseMessage.text = message.ToUpper();
    }
    
    public void CloseMessage() 
    {
        gameObject.SetActive(false);
    }
    
}
