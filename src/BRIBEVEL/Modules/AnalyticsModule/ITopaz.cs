/*
 * Extends the event logger with an Initialize call, a settable Initialized flag, and read-only
 * session and install facts: ad id, first session, activation date, reinstall, session count,
 * first install id and first install app version.
 */
namespace BRIBEVEL.Modules.AnalyticsModule
{
    public interface ITopaz : IAnalyticsLogger
    {
        bool Initialized { get; set; }

        void Initialize();

        string AdId
        {
            get;
        }

        bool IsFirstSession
        {
            get;
        }

        string ActivationDate
        {
            get;
        }

        bool IsReinstall
        {
            get;
        }

        int NumSessions
        {
            get;
        }

        string FirstInstallId
        {
            get;
        }

        string FirstInstallAppVersion
        {
            get;
        }

        void SetHeaderModifier(string key, string str);
    }
}
