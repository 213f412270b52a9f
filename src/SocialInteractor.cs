using System;
using GooglePlayGames;

/// <summary>
/// The player's account on the game services (Google Play Games).
/// </summary>
public class SocialInteractor
{
	public SocialInteractor()
	{
		PlayGamesPlatform.Activate();
	}

	public bool IsAuthenticated
	{
		get { return UnityEngine.Social.localUser.authenticated; }
	}

	public string UserId
	{
		get { return UnityEngine.Social.localUser.id; }
	}

	public void Connect(Action<bool> signedIn)
	{
		UnityEngine.Social.localUser.Authenticate(signedIn);
	}
}
