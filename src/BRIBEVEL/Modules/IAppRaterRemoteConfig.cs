/*
 * Produces an AppRater.Config from a supplied default config.
 */
namespace BRIBEVEL.Modules
{
    public interface IAppRaterRemoteConfig
    {
        AppRater.Config GetAppRaterConfig(AppRater.Config defaultConfig);
    }
}
