using UnityEngine;

/// <summary>
/// Simple attribute to flag a field as read only in the inspector, which
/// helps make the point that changing the value isn't going to do anything.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
