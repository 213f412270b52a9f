/*
 * Draws radar items as sprites under a rotating anchor. UpdateRadar rebuilds the sprite set
 * whenever the item count changes. It then positions each sprite by item Number, picks its shape
 * and color from the item's view, shape and state, and eases the anchor toward the current
 * heading. The scale label and the alert tween are driven by their own public methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RadarUIController : MonoBehaviour
{

    [SerializeField] GameObject _radarIcon;
    [SerializeField] Transform _radarAnchor;
    [SerializeField] UILabel _radarScale;
    [SerializeField] UITweener _alertTweener;

    Dictionary<int, UISprite> _radarIcons;

    public void UpdateRadar(ICollection<MissionRadar.RadarItem> items, float headingDegrees)
    {

        // Two items sharing a Number share one dictionary entry, so the counts then never match
        // and the icons are rebuilt on every call.
        if (_radarIcons == null || items.Count != _radarIcons.Count)
        {
            CreateIcons(items);
            // Snaps to the heading after a rebuild instead of easing from the old orientation.
            _radarAnchor.rotation = Quaternion.Euler(0, 0, headingDegrees);
        }

        foreach (var item in items)
        {
            UISprite sprite = null;
            if (_radarIcons.TryGetValue(item.Number, out sprite))
            {
                sprite.transform.localPosition = new Vector3(item.Position.x, item.Position.y, 0);
                if (item.OutOfView)
                {
                    sprite.spriteName = "Triangle";
                    // This is a world rotation, not a local one: heading 90 with an Angle of pi/2
                    // radians gives 90 - 90 = 0 degrees.
                    sprite.transform.rotation = Quaternion.Euler(0, 0, headingDegrees - item.Angle * Mathf.Rad2Deg);
                }
                else
                {
                    switch (item.Shape)
                    {
                        case MissionRadar.ItemShape.Square: sprite.spriteName = "Square";
                            break;
                        case MissionRadar.ItemShape.Cross: sprite.spriteName = "Cross";
                            break;
                        default:
                            sprite.spriteName = "Circle";
                            break;
                    }
                    
                    // Identity world rotation keeps in-view icons upright however the anchor is
                    // turned.
                    sprite.transform.rotation = Quaternion.LookRotation(Vector3.forward);
                }

                switch (item.State)
                {
                    case MissionRadar.ItemState.Active: 
                        sprite.color = Color.green;
                        // Depth 2 draws highlighted items above depth-1 ones such as completed or
                        // inactive items.
                        sprite.depth = 2;
                        break;
                    case MissionRadar.ItemState.Completed:
                        sprite.color = Color.clear;
                        sprite.depth = 1;
                        break;
                    case MissionRadar.ItemState.Deactive:
                        sprite.color = new Color(0.8f, 0.8f, 0.8f, 1);
                        sprite.depth = 1;
                        break;
                    case MissionRadar.ItemState.Drop:
                        sprite.color = new Color(0.58f, 0.39f, 0.89f, 1);
                        sprite.depth = 2;
                        break;
                    case MissionRadar.ItemState.Passengers:
                        sprite.color = new Color(0.52f, 0.75f, 0.21f, 1);
                        sprite.depth = 2;
                        break;
                    case MissionRadar.ItemState.Rescue:
                        sprite.color = new Color(0.94f, 0.39f, 0.13f, 1);
                        sprite.depth = 2;
                        break;
                    case MissionRadar.ItemState.Coin:
                        sprite.color = new Color(0.94f, 0.90f, 0.0f, 1);
                        sprite.depth = 2;
                        break;
                }

                // These checks run after the state switch, so a hidden item stays clear whatever
                // its state.
                if(item.OutOfView && !item.VisibleOutOfView)
                {
                    sprite.color = Color.clear;
                    sprite.depth = 1;
                }

                if(item.Shape == MissionRadar.ItemShape.None)
                {
                    sprite.color = Color.clear;
                    sprite.depth = 1;
                }
            }
        }
        
        // GameTime.DeltaTime is used as the interpolation fraction, so each call closes that
        // fraction of the remaining angle; a value of 0.02 closes 2% of it.
        _radarAnchor.rotation = Quaternion.Slerp(_radarAnchor.rotation, Quaternion.Euler(0, 0, headingDegrees), GameTime.DeltaTime);
    }

    void CreateIcons(ICollection<MissionRadar.RadarItem> items)
    {
        _radarIcons = new Dictionary<int, UISprite>();

        // Destroy takes effect at the end of the frame, so the old sprites still exist while the
        // new ones are being added.
        var oldIcons = _radarAnchor.gameObject.GetComponentsInChildren<UISprite>();

        foreach (var oldIcon in oldIcons)
        {
            Destroy(oldIcon.gameObject);
        }

        foreach (var item in items)
        {
            var go = Instantiate(_radarIcon, Vector3.zero, Quaternion.identity);
            go.transform.parent = _radarAnchor;
            go.transform.localPosition = Vector3.zero;
            // Instantiate copies the template's active state, so the copy is activated explicitly.
            go.SetActive(true);

            var sprite = go.GetComponent<UISprite>();
            sprite.MakePixelPerfect();

            // Keyed by item Number, which is how UpdateRadar finds each sprite.
            _radarIcons[item.Number] = sprite;
        }
    }

    public void UpdateScaleLabel(int scale)
    {
        _radarScale.text = string.Format(Localization.Get("HudRadarScale"), scale);
    }

    public void PlayRadarAlert()
    {
        _alertTweener.gameObject.SetActive(true);
        _alertTweener.ResetToBeginning();
        _alertTweener.PlayForward();
    }

    public void FinishedRadarAlert()
    {
        _alertTweener.gameObject.SetActive(false);
    }
}
