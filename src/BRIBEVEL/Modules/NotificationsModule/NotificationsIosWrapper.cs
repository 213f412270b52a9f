/*
 * Declares an empty class; nothing shown here refers to it.
 */
namespace BRIBEVEL.Modules.NotificationsModule
{
    public class NotificationsIosWrapper
    {
    }
}
