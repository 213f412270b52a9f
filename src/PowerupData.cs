/*
 * Asset describing one power-up. Thumbnail loads the active image path from Resources when the
 * current user has unlocked this power-up type, and the inactive path otherwise. Both
 * serialization callbacks are empty.
 */
using UnityEngine;
using User.Profile;

public class PowerupData : ScriptableObject, ISerializationCallbackReceiver
{
    [SerializeField]
    string _name;
    [SerializeField]
    PowerupType _type;    

    [SerializeField, ReadOnly] 
    string _activeThumbnailPath;
    [SerializeField, ReadOnly] 
    string _inactiveThumbnailPath;

    [SerializeField]
    Texture2D _thumbnailActive;
    [SerializeField]
    Texture2D _thumbnailInactive;

    public bool HasUnlocked
    {
        get { return App.User.HasUnlockedPowerup(_type); }
    }
    public Texture2D Thumbnail
    {
        // Loads on every read, and Resources.Load returns null when nothing exists at the path.
        get { return HasUnlocked ? Resources.Load(_activeThumbnailPath) as Texture2D : Resources.Load(_inactiveThumbnailPath) as Texture2D; }
    }
    public void OnBeforeSerialize()
    {
        
    }
    public void OnAfterDeserialize()
    {
        
    }
}
