/*
 * Resets the UIScrollView on the same object 0.1 seconds after start. It snaps a horizontal
 * scrollbar to its start and turns off dragging when the content fits.
 */
using UnityEngine;

public class CenterScrollView : MonoBehaviour
{
    private void Start()
    {
        Invoke("SetUpScrollView", 0.1f);
    }

    private void SetUpScrollView()
    {
        var scrollView = gameObject.GetComponent<UIScrollView>();
        scrollView.ResetPosition();

        if (scrollView.shouldMoveHorizontally)
        {
            scrollView.horizontalScrollBar.value = 0.0f;
        }

        scrollView.disableDragIfFits = true;
    }
}
