/*
 * Shows altitude as a feet label and as a bar filled by altitude over maxAltitude, colored red
 * once altitude reaches the maximum.
 */
using UnityEngine;

/// <summary>
/// Relative Height display script
/// </summary>
public class RelativeAltitudeUIController : MonoBehaviour
{
    // Field references to the UI
    [SerializeField]
    UIProgressBar _altitudeBar;
    [SerializeField]
    UILabel _altitudeLabel;

    readonly Color greenColor = new Color(0.27058825f, 0.6039216f, 0);
    readonly Color redColor = new Color(0.90588236f, 0f, 0f);

    public void SetInfo(float altitude, float maxAltitude)
    {
        // Floors the feet value and pads it to five digits, so 1234.7 ft shows as 01234ft.
        _altitudeLabel.text = string.Format("{0:00000}ft", Mathf.FloorToInt(altitude * Conversions.MetersToFeet));
        _altitudeBar.value = altitude / maxAltitude;

        _altitudeBar.foregroundWidget.color = altitude < maxAltitude ? greenColor : redColor;
    }

}
