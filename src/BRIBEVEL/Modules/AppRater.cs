using System;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    /// <summary>
    /// Asks the player, once, to review the app; a yes opens the app's store page.
    /// </summary>
    public static class AppRater
    {
        private const string AskedKey = "BRIBEVEL.Modules.AppRater.Asked";

        /// <summary>
        /// The remote settings of the rater.
        /// </summary>
        public class Config
        {
        }

        public static bool HasAsked
        {
            get { return PlayerPrefs.GetInt(AskedKey, 0) == 1; }
        }

        /// <summary>
        /// Shows the popup when the player has not been asked before and canAsk agrees; true when it was shown.
        /// </summary>
        public static bool AskForReview(IAppRaterPopup popup, Func<bool> canAsk)
        {
            if (HasAsked || !canAsk())
            {
                return false;
            }
            PlayerPrefs.SetInt(AskedKey, 1);
            PlayerPrefs.Save();

            Action yes = null, no = null;
            yes = () =>
            {
                popup.UnregisterYesCallback(yes);
                popup.UnregisterNoCallback(no);
                popup.Hide();
                Application.OpenURL("market://details?id=" + Application.identifier);
            };
            no = () =>
            {
                popup.UnregisterYesCallback(yes);
                popup.UnregisterNoCallback(no);
                popup.Hide();
            };
            popup.SetupReviewLayout();
            popup.RegisterYesCallback(yes);
            popup.RegisterNoCallback(no);
            popup.Show();
            return true;
        }
    }
}
