/*
 * Resets a RectTransform so it fills its parent exactly, with no rotation, unit scale and a
 * centred pivot.
 */
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
    internal class UIUtils
    {
        internal static void ResetRectTransform(RectTransform rectTransform)
        {
            rectTransform.localRotation = Quaternion.identity;
            rectTransform.localScale = Vector3.one;
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.anchoredPosition3D = Vector3.zero;
            // With the anchors at the parent's corners, zero offsets make the rect's edges match
            // the parent's edges.
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
        }

    }
}
