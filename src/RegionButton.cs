/*
 * Fills one region button from a RegionData and, on click, passes that region to
 * EventRegionSelected only when it is unlocked.
 */
using System;
using UnityEngine;


/// <summary>
/// Represents a region button in the Region menu.
/// </summary>
public class RegionButton : MonoBehaviour
{

    [SerializeField] UILabel _titleLabel;
    [SerializeField] UILabel _starsNeededlabel;
    [SerializeField] UILabel _starsCountlabel;
    [SerializeField] UITexture _texture;
    [SerializeField] GameObject _lockedGroup;

    /// <summary>
    /// Fired when the user clicks this button.
    /// </summary>
    public Action<RegionData> EventRegionSelected;

    RegionData _region;


    public void Setup(RegionData region)
    {
        _region = region;
        _titleLabel.text = region.Title;
        
        _starsNeededlabel.text = region.StarsNeeded.ToString();
        _lockedGroup.SetActive(region.IsUnlocked == false);

        int max;
        int star;
        // CountStars fills max first and the earned count second; with 5 earned of 9 the label
        // reads 5 / 9.
        region.CountStars(out max, out star);

        _starsCountlabel.text = star + " / " + max;

        _texture.mainTexture = region.Image;
    }

    public void OnClick()
    {
        // Setup must run first because _region is read here; clicks on a locked region do nothing.
        if (_region.IsUnlocked)
        {
            if (EventRegionSelected != null)
            {
                EventRegionSelected(_region);
            }
        }
    }
}
