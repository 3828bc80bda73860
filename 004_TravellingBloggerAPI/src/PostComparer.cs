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
                    // ID sorting requires Engine to be set. If ParseID returns something that is
                    // not IComparable, x1 becomes null and CompareTo throws.
                    x1 = _engine.ParseID(x.PostId) as IComparable;
                    y1 = _engine.ParseID(y.PostId) as IComparable;
                    break;
                
                case SortTypes.Name:
                    // A null Title would throw here.
                    x1 = x.Title;
                    y1 = y.Title;
                    break;
            }

            result = x1.CompareTo(y1);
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
