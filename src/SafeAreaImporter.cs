using UnityEngine;

public static class SafeAreaImporter
{
    private static Rect? cachedSafeAreaRect;

    public static Rect GetRect()
    {
        // The safe area is read and normalized only on the first call. Every later call returns
        // that first result, even if orientation changes.
        return cachedSafeAreaRect ?? (Rect)(cachedSafeAreaRect = Screen.safeArea.NormalizeSafeArea());
    }

    public static bool HasSafeArea()
    {
        var safeArea = GetRect();
        // A 0.01 tolerance absorbs rounding in the normalized values. For example, a width of
        // 0.995 still counts as full screen.
        return Mathf.Abs(safeArea.x) > 0.01f || Mathf.Abs(safeArea.y) > 0.01f || 
            Mathf.Abs(1f - safeArea.width) > 0.01f || Mathf.Abs(1f - safeArea.height) > 0.01f;
    }

    private static Rect NormalizeSafeArea(this Rect refRect)
    {
        if(Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            refRect.x = refRect.x / Screen.width;
            refRect.y = refRect.y / Screen.height;
        }
        else
        {
            refRect.x = refRect.x / Screen.width;
            refRect.y = refRect.y / Screen.height;
        }

        // Screen.width and Screen.height follow the current orientation, as the safe area does, so
        // every value is divided by the side along its own axis.
        refRect.width = refRect.width / Screen.width;
        refRect.height = refRect.height / Screen.height;

        return refRect;
    }
}
