using UnityEngine;

/// <summary>
/// In-app purchase state: whether billing is ready and whether the player has ever paid.
/// </summary>
public static class Iap
{
	private const string PayingUserKey = "Iap.IsPayingUser";

	public static bool Initialized { get; set; }

	public static bool IsPayingUser
	{
		get { return PlayerPrefs.GetInt(PayingUserKey, 0) == 1; }
		set
		{
			PlayerPrefs.SetInt(PayingUserKey, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
}
