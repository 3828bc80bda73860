/*
 * Declares the operations a blog engine exposes. Capability flags report what the engine supports,
 * and Config binds it to one BlogConfiguration. Operations cover listing, reading, creating,
 * editing and deleting posts and pages, plus categories and media uploads. Utility members load
 * and save a Post in a local file, with posts and pages sharing the Post type.
 */
using System.Collections.Generic;

namespace TravellingBlogger.API
{
    public interface IBlogAPI
    {
        #region properties

        bool CanUploadFiles { get; }
        bool CanCreateCategory { get; }
        bool SupportsSlugs { get; }
        bool SupportPages { get; }

        BlogConfiguration Config { get; set; }

        #endregion properties

        #region API
        /**
         * Category API
         */
        List<Category> GetAllCategories();

        /**
        * Post API
        */
        List<Post> GetAllPosts();
        Post GetPost(string postId);
        string CreatePost(Post p, bool publish);
        void EditPost(Post p, bool publish);
        void DeletePost(Post p);

        /**
         * Page API
         */
        List<Post> GetAllPages();
        Post GetPage(string pageId);
        string CreatePage(Post p, bool publish);
        void EditPage(Post p, bool publish);
        void DeletePage(Post p);
        
        /**
         * Media API
         */
        NewMediaInfo UploadNewMedia(string path);
        string CreateCategory(Category c);

        /**
         * Utility API
         */
        Post LoadPostFromFile(string filename, bool isPage);
        void SavePostToFile(Post p, string filename);
        object ParseID(string id);
        #endregion API
    }
}
