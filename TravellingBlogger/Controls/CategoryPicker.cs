/*
 * Presents the blog's categories as a checkbox list for one post and lets the user create new ones
 * below it. Setting Post asks BlogManager for the engine's categories, rebuilds the rows with the
 * post's own categories ticked, and records normalised names for duplicate checks. Create sends a
 * new category to the engine and appends it as a ticked row, and Value reads the row ticks
 * directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using TravellingBlogger.API;
using System.Windows.Forms;

namespace TravellingBlogger.Controls
{
	public class CategoryPicker : UserControl
	{
		private IContainer components;
		private ListView ctlCategoryList;
		private Panel pnlNew;
		private Button btnCreate;
		private TextBox txtCategoryName;
		private Label lblNewTitle;
		private ColumnHeader ctlNameCol;
		
		IBlogAPI _engine;
		
		public IBlogAPI Engine {
			get { return _engine; }
			set { _engine = value; }
		}
		/// <summary>
		/// Assigning a post reloads categories from the engine, so Engine must be set first.
		/// </summary>
		public Post Post {
			get { return _post; }
			set { 
				_post = value; 
				LoadValues();
			}
		}
		 
		/// <summary>
		/// Trimmed lower-case copies of every listed name, used only for the duplicate check; "
		/// Travel " is stored as "travel".
		/// </summary>
		List<string> _catNames;
		List<Category> _categories;
				
		/// <summary>
		/// Returns the display text of every ticked row, including categories created in this
		/// session.
		/// </summary>
		public List<string> Value {
			get {
				List<string> result = new List<string>();
				foreach (ListViewItem item in ctlCategoryList.Items) {
					if (item.Checked) {
						result.Add(item.Text);
					}
				}
				return result;
			}
		}
		
		Post _post;
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.ctlCategoryList = new ListView();
			this.pnlNew = new Panel();
			this.btnCreate = new Button();
			this.txtCategoryName = new TextBox();
			this.lblNewTitle = new Label();
			this.ctlNameCol = new ColumnHeader();
			this.pnlNew.SuspendLayout();
			this.SuspendLayout();
			// 
			// ctlCategoryList
			// 
			this.ctlCategoryList.CheckBoxes = true;
			this.ctlCategoryList.Columns.Add(this.ctlNameCol);
			this.ctlCategoryList.Dock = DockStyle.Top;
			this.ctlCategoryList.HeaderStyle = ColumnHeaderStyle.None;
			this.ctlCategoryList.Location = new Point(0, 0);
			this.ctlCategoryList.Name = "ctlCategoryList";
			this.ctlCategoryList.Size = new Size(286, 194);
			this.ctlCategoryList.TabIndex = 0;
			this.ctlCategoryList.View = View.Details;
			// 
			// pnlNew
			// 
			this.pnlNew.Controls.Add(this.btnCreate);
			this.pnlNew.Controls.Add(this.txtCategoryName);
			this.pnlNew.Controls.Add(this.lblNewTitle);
			this.pnlNew.Dock = DockStyle.Bottom;
			this.pnlNew.Location = new Point(0, 200);
			this.pnlNew.Name = "pnlNew";
			this.pnlNew.Size = new Size(286, 64);
			// 
			// btnCreate
			// 
			this.btnCreate.Location = new Point(156, 32);
			this.btnCreate.Name = "btnCreate";
			this.btnCreate.Size = new Size(72, 22);
			this.btnCreate.TabIndex = 2;
			this.btnCreate.Text = "Create";
			this.btnCreate.Click += new EventHandler(this.btnCreate_Click);
			// 
			// txtCategoryName
			// 
			this.txtCategoryName.Location = new Point(2, 32);
			this.txtCategoryName.Name = "txtCategoryName";
			this.txtCategoryName.Size = new Size(147, 21);
			this.txtCategoryName.TabIndex = 1;
			// 
			// lblNewTitle
			// 
			this.lblNewTitle.Location = new Point(2, 8);
			this.lblNewTitle.Name = "lblNewTitle";
			this.lblNewTitle.Size = new Size(129, 20);
			this.lblNewTitle.Text = "Create new category";
			// 
			// ctlNameCol
			// 
			this.ctlNameCol.Text = "Name";
			this.ctlNameCol.Width = 60;
			// 
			// CategoryPicker
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.pnlNew);
			this.Controls.Add(this.ctlCategoryList);
			this.Name = "CategoryPicker";
			this.Size = new Size(286, 264);
			this.pnlNew.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The single column spans the whole control so long names are not cut, and the list
			// takes the height left above the create panel: 264 - 64 = 200 at the default size.
			ctlNameCol.Width = this.Width;
			ctlCategoryList.Height = this.Height - pnlNew.Height;
		}
		public CategoryPicker() : base()
		{
			InitializeComponent();			
		}
		void ShowError(string message)
		{
			MessageBox.Show(message, "Error", 
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button1);
			// Resets the cursor so a wait cursor does not remain after an error message.
			Cursor.Current = Cursors.Default;
		}
		void LoadValues()
		{
			// Rebuilds categories, normalised names and rows from scratch on every call; _post
			// must be non-null because its Categories are read for each row.
			_categories = BlogManager.LoadCategories(_engine);
			_catNames = new List<string>();
			ctlCategoryList.Items.Clear();
			ListViewItem item;
			foreach (Category c in _categories) {
				item = new ListViewItem(c.Name);
				_catNames.Add(c.Name.Trim().ToLower());
				// Ticks are matched on the exact category name, while duplicate detection uses the
				// trimmed lower-case form.
				if (_post.Categories.Contains(c.Name)) {
					item.Checked = true;
				}
				ctlCategoryList.Items.Add(item);			
			}			
		}
		/// <summary>
		/// A name is rejected when it matches an existing one ignoring case and surrounding spaces.
		/// A created category is added ticked and to _catNames, so the same name is not created
		/// twice.
		/// </summary>
		void btnCreate_Click(object sender, EventArgs e)
		{
			string newCat = txtCategoryName.Text.Trim();
			if (!string.IsNullOrEmpty(newCat)) {
				if (_catNames.Contains(newCat.ToLower())) {
					ShowError("Sorry, category already exists.");
					return;
				}
				try {
					Category cat = new Category();
					cat.Name = newCat;
					cat.IsNew = true;
					// The engine call comes before any local change, so if it throws, the typed
					// name stays in the box and no row or name is added.
					BlogManager.CreateCategory(_engine, cat);
					txtCategoryName.Text = string.Empty;
					_catNames.Add(newCat.ToLower());
					ListViewItem item = new ListViewItem(newCat);
					item.Checked = true;
					ctlCategoryList.Items.Add(item);
				} catch {
					ShowError("Sorry, category could not be created.");
				}
			} else {
				ShowError("Please enter the category name");
			}
		}
	}
}
