/*
 * Hooks for reporting when a review popup appears and which option the user picks.
 */
namespace BRIBEVEL.Modules
{
    public interface IAppRaterAnalytics
    {
        void OnReviewPopupShown(bool showCustomPopup);

        void OnReviewOptionSelected(string option);
    }
}
