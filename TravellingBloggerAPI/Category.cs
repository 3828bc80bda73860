/*
 * Plain data holder for one blog category. BlogManager writes each field as an XML attribute and
 * reads it back. All strings start empty, not null.
 */
namespace TravellingBlogger.API
{
	public class Category
	{
		private string _categoryId = string.Empty;
		public string CategoryId
		{
			get { return _categoryId; }
			set { _categoryId = value; }
		}

		/// <summary>
		/// Set per category; BlogManager saves it and reads it back as "true" or "false".
		/// </summary>
		private bool _isNew = false;
		public bool IsNew
		{
			get { return _isNew; }
			set { _isNew = value; }
		}

		private string _parentId = string.Empty;
		public string ParentId
		{
			get { return _parentId; }
			set { _parentId = value; }
		}

		private string _name = string.Empty;
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		 private string _description = string.Empty;
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		private string _slug = string.Empty;
		public string Slug
		{
			get { return _slug; }
			set { _slug = value; }
		}
	}
}
