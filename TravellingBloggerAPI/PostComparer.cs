using System;
using System.Collections.Generic;

namespace TravellingBlogger.API
{
    /// <summary>
    /// Orders posts for the SortedList in GetFiles. By default it sorts by date, newest first.
    /// </summary>
    public class PostComparer : IComparer<Post>
    {
        public enum SortTypes
        {
            ID,
            Name,
            Date
        }

        private IBlogAPI _engine; 
        public IBlogAPI Engine 
        {
            get { return _engine; }
            set { _engine = value; }
        }

        private SortTypes _sortType = SortTypes.Date;
        public SortTypes SortType
        {
            get { return _sortType; }
            set { _sortType = value; }
        }

        private bool _reverse = true;
        public bool Reverse
        {
            get { return _reverse; }
            set { _reverse = value; }
        }

        #region IComparer<Post> Members

        /// <summary>
        /// Equal keys are reported as -1, so the SortedList never sees duplicates and never throws
        /// on Add. The cost is that the order is inconsistent, and lookups by key fail.
        /// </summary>
        public int Compare(Post x, Post y)
        {
            IComparable x1 = null;
            IComparable y1 = null;
            int result;

            switch (_sortType)
            {
                case SortTypes.Date:
                    x1 = x.DateCreated;
                    y1 = y.DateCreated;
                    break;
                
                case SortTypes.ID:
                    // ID sorting requires Engine to be set. A new post has no id yet: it is left
                    // null, which sorts below every id.
                    x1 = String.IsNullOrEmpty(x.PostId) ? null : _engine.ParseID(x.PostId) as IComparable;
                    y1 = String.IsNullOrEmpty(y.PostId) ? null : _engine.ParseID(y.PostId) as IComparable;
                    break;
                
                case SortTypes.Name:
                    // A null Title sorts below every other.
                    x1 = x.Title;
                    y1 = y.Title;
                    break;
            }

            result = System.Collections.Comparer.Default.Compare(x1, y1);
            // don't return 0 for same items... it'll throw off the sorting. 
            if (result == 0)
                result = -1; 

            if (_reverse)
                result *= -1;
            return result;
        }

        #endregion
    }

}
