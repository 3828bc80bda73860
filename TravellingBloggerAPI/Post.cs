/*
 * A blog post or page held in memory. IsPage is fixed in the constructor. Setting Title also
 * replaces Slug. FileName is filled in by BlogManager.GetFiles when a post is loaded from disk.
 * PostComparer orders posts by DateCreated, PostId or Title. EditStatusFromString turns stored
 * text back into an EditStatusCodes value.
 */
using System;
using System.Collections.Generic;

namespace TravellingBlogger.API
{
	public class Post
	{
		public enum EditStatusCodes
		{
			None,
			Deleted,
			Draft,
			Published
		}

		/// <summary>
		/// The constructor assigns DateCreated the current UTC time, which replaces the local-time
		/// value from the field initializer.
		/// </summary>
		public Post(bool isPage)
		{
			_categories = new List<string>();
			_isPage = isPage;
			_dateCreated = DateTime.UtcNow;
		}

		private string _fileName = string.Empty;
		public string FileName
		{
			get { return _fileName; } 
			set { _fileName = value; } 
		}
		
		
		private bool _isNew = false;
		public bool IsNew
		{
			get { return _isNew; }
			set { _isNew = value;}
		}

		private EditStatusCodes _editStatus = EditStatusCodes.None;
		public EditStatusCodes EditStatus
		{
			get { return _editStatus; }
			set { _editStatus = value; } 
		}

		private bool _isPage = false;
		public bool IsPage
		{
			get { return _isPage; }
		}

		private DateTime _dateCreated = DateTime.Now;
		public DateTime DateCreated
		{
			get { return _dateCreated; }
			set { _dateCreated = value; }
		}


		private string _postId = string.Empty;
		/// <summary>
		/// Only code in this assembly can set it. BlogManager uses it as the post's file name.
		/// </summary>
		public string PostId
		{
			get { return _postId; }
			internal set { _postId = value; }
		}


		private string _description = string.Empty;
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}


		private string _title = string.Empty; 
		public string Title
		{
			get { return _title; }
			// For example, "  Hello World " gives the slug "hello-world", and a double space
			// becomes "--". A custom Slug set earlier is overwritten, and a null title throws at
			// ToLower.
			set 
			{ 
				_title = value;

				// whenever the title changes, automatically create the slug
				_slug = _title.ToLower().Trim().Replace(" ", "-"); 
			}
		}

		private List<string> _categories;
		public List<string> Categories
		{
			get { return _categories; }
			set { _categories = value; }
		}

		private string _textMore = string.Empty;
		public string TextMore
		{
			get { return _textMore; }
			set { _textMore = value; }
		}

		private bool _allowComments = true;
		public bool AllowComments
		{
			get { return _allowComments; }
			set { _allowComments = value; }
		}

		private bool _allowPing = true;
		public bool AllowPing
		{
			get { return _allowPing; }
			set { _allowPing = value; }
		}

		private string _slug = string.Empty;
		public string Slug
		{
			get { return _slug; }
			set { _slug = value; }
		}

		private XmlRPCStruct _struct;
		public XmlRPCStruct Struct
		{
			get { return _struct; }
			set { _struct = value; }
		}

		private string _excerpt = string.Empty;
		public string Excerpt
		{
			get { return _excerpt; }
			set { _excerpt = value; }
		}

		private string _link;
		public string Link
		{
			get { return _link; }
			internal set { _link = value; }
		}

		private string _permaLink;
		public string PermaLink
		{
			get { return _permaLink; }
			internal set { _permaLink = value; }
		}

		private string _status = string.Empty;
		public string Status
		{
			get { return _status; }
			set { _status = value; }
		}

		private string _parentId = string.Empty;
		public string ParentId
		{
			get { return _parentId; }
			set { _parentId = value; }
		}

		private int _order = 0;
		public int Order
		{
			get { return _order; }
			set { _order = value; }
		}

		private string _mediaFiles = string.Empty;
		public string MediaFiles
		{
			get	{ return _mediaFiles;}
			set	{ _mediaFiles = value;}
		}

		/// <summary>
		/// Matching ignores case, and any unrecognised text gives None. A null string throws at
		/// ToLower.
		/// </summary>
		public static EditStatusCodes EditStatusFromString(string s)
		{
			switch (s.ToLower())
			{
				case "none": return EditStatusCodes.None;
				case "deleted": return EditStatusCodes.Deleted;
				case "draft": return EditStatusCodes.Draft;
				case "published": return EditStatusCodes.Published;
			}

			return EditStatusCodes.None;
		}

		/// <summary>
		/// Returns the title, so a list of posts displays their titles.
		/// </summary>
		public override string ToString()
		{
			return _title;
		}
	}
}
