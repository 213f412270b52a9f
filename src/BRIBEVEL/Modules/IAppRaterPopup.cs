/*
 * Contract for a review prompt that can be shown, hidden and laid out, with yes and no callbacks
 * that callers register and unregister.
 */
using System;

namespace BRIBEVEL.Modules
{
    public interface IAppRaterPopup
    {
        void Show();

        void Hide();

        void SetupReviewLayout();

        void RegisterNoCallback(Action noAction);

        void RegisterYesCallback(Action yesAction);

        void UnregisterNoCallback(Action noAction);

        void UnregisterYesCallback(Action yesAction);
    }
}
