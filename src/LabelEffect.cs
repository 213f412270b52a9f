/*
 * Holds a label effect's on/off state, color, and either an offset distance or padding.
 */
using UnityEngine;

internal class LabelEffect
{
    public bool enabled = false;
    public Color color;
    public Vector2 distance;
    public int padding = 0;

    /// <summary>
    /// Chains with a zero distance, so this form uses padding only.
    /// </summary>
    internal LabelEffect(bool enabled, Color color, int padding) : this(enabled, color, Vector2.zero)
    {
        this.padding = padding;
    }

    internal LabelEffect(bool enabled, Color color, Vector2 distance)
    {
        this.enabled = enabled;
        this.color = color;
        this.distance = distance;
    }
}
