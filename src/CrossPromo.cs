using System;
using BRIBEVEL.Modules;
using UnityEngine;

/// <summary>
/// Cross promotion of another app: the campaign on offer is the remote config's, over the default one set here.
/// </summary>
[Serializable]
public class CrossPromo
{
	[Serializable]
	public class Campaign
	{
		public string Id;
		public string AppUrl;
		// Resources path of the campaign's picture.
		public string Image;

		public bool HasShown
		{
			get { return PlayerPrefs.GetInt(ShownKey, 0) == 1; }
		}

		public Texture Texture
		{
			get { return Resources.Load<Texture>(Image); }
		}

		public void MarkAsShown()
		{
			PlayerPrefs.SetInt(ShownKey, 1);
			PlayerPrefs.Save();
		}

		private string ShownKey
		{
			get { return "CrossPromo.Shown." + Id; }
		}
	}

	[SerializeField]
	private Campaign _campaign;

	public Campaign GetCampaign()
	{
		return RemoteConfig.Get("CrossPromo", _campaign);
	}

	/// <summary>
	/// A screen of 7 inches or more across.
	/// </summary>
	public bool IsTablet
	{
		get { return new Vector2(Screen.width, Screen.height).magnitude / Screen.dpi >= 7f; }
	}
}
