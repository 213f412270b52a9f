/*
 * Combines the video and cross promotion interfaces into one type, adding no members.
 */
namespace BRIBEVEL.Modules
{
    public interface IVideoCrosspromo : IVideo, ICrosspromo
    {
    }
}
