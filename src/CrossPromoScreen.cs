/*
 * Displays a not-yet-shown cross-promotion image in a phone or tablet layout and reports display,
 * dismissal or acceptance to analytics. Setup must run before Show, since it stores the campaign
 * that the other methods use.
 */
using UnityEngine;


public class CrossPromoScreen : UIScreen
{
 [SerializeField] UITexture _iphoneTexture;
 [SerializeField] UITexture _ipadTexture;
 [SerializeField] GameObject _iphoneView;
 [SerializeField] GameObject _ipadView;
 [SerializeField] GameObject _closeButton;

 CrossPromo.Campaign _campaign;

 /// <summary>
 /// Returns false if there is no unshown campaign or it has no texture; both views are deactivated
 /// first so at most one stays active.
 /// </summary>
 public bool Setup()
 {
  var campaign = App.CrossPromo.GetCampaign();
  _ipadView.SetActive(false);
  _iphoneView.SetActive(false);

  if (campaign != null && !campaign.HasShown)
  {
   _campaign = campaign;
   var texture = campaign.Texture;
   if (texture != null)
   {
    if (App.CrossPromo.IsTablet)
    {
     _ipadTexture.mainTexture = texture;
     _ipadView.SetActive(true);
    }
    else
    {
     _iphoneTexture.mainTexture = texture;
     _iphoneView.SetActive(true);
    }

    return true;
   }
  }

  return false;
 }

 public override void Show()
 {
  base.Show();

  if (_campaign != null)
  {
   Analytics.CrossPromoDisplay(_campaign);
  }
 }

 public void Close()
 {
  if (_campaign != null)
  {
   Analytics.CrossPromoDismiss(_campaign);
   _campaign.MarkAsShown();
  }

  base.Hide();
 }

 public void ShowApp()
 {
  if (_campaign != null)
  {
   Application.OpenURL(_campaign.AppUrl);
   // Marking it shown makes later Setup calls return false for this campaign.
   _campaign.MarkAsShown();

   Analytics.CrossPromoAccept(_campaign);
  }

  base.Hide();
 }
}
