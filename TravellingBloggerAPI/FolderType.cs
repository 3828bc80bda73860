/*
 * Names three folder kinds, numbered 0 to 2.
 */
namespace TravellingBlogger.API
{
    public enum FolderType
    {
        Home = 0, Pages = 1, Posts = 2
    };
}
