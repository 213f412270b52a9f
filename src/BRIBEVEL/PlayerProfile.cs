/*
 * Keeps the player id in PlayerPrefs behind a cached PlayerInfo and forwards its Changed event as
 * PlayerIdChanged.
 */
using System;
using UnityEngine;

namespace BRIBEVEL
{
	public static class PlayerProfile
	{
		static PlayerProfile()
		{
			playerId = new PlayerInfo ("BRIBEVEL.Core.PlayerProfile.PlayerId");
			playerId.Changed += () => { if (PlayerIdChanged != null) PlayerIdChanged (); };
		}

		private class PlayerInfo
		{
			private string Key;
			private string currentInfo;

			public PlayerInfo(string key)
			{
				Key = key;
			}

			public event Action Changed;

			public string Info
			{
				get 
				{ 
					// An empty cache is read from PlayerPrefs again on every get, so an unset id
					// returns an empty string each time.
					if (string.IsNullOrEmpty (currentInfo))
						currentInfo = PlayerPrefs.GetString (Key);
					return currentInfo;
				}
				set
				{ 
					// Null, empty and unchanged values are ignored, so the id cannot be cleared
					// this way. Changed fires only on a real change, and only after the value is
					// saved.
					if (string.IsNullOrEmpty (value) || currentInfo == value)
						return;
					
					currentInfo = value;
					PlayerPrefs.SetString (Key, value);
					PlayerPrefs.Save ();
					if (Changed != null) Changed ();
				}
			}

			public bool InfoAsBool
			{
				get 
				{
					return Info == bool.TrueString;
				}
				set 
				{
					Info = value.ToString();
				}
			}
		}

		/// <summary>
		/// Called when player id changes.
		/// </summary>
		public static event Action PlayerIdChanged;

		private static PlayerInfo playerId;
		public static string PlayerId
		{
			get { return playerId.Info; }
			set { playerId.Info = value; }
		}
	}
}
