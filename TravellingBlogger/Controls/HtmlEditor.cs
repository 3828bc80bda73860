/*
 * Plain-text HTML editor: a multiline text box above a toolbar whose two drop-downs wrap the
 * selection in tags or insert image placeholders. Both drop-downs keep an empty first entry and
 * reset to it after each insert, and every insert goes through InsertAroundSelection. The Media
 * list supplies the image entries, whose placeholder numbers are positions in that list, and Text
 * converts line endings between the stored form and the text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace TravellingBlogger.Controls
{
	public class HtmlEditor : UserControl
	{
		#region Public properties

		/// <summary>
		/// Replacing the list rebuilds the image drop-down: an empty entry first, then one
		/// MediaInfo per path, so drop-down index i+1 stands for Media[i]. The value must not be
		/// null, since it is enumerated.
		/// </summary>
		public List<string> Media
		{
			get { return _media; }
			set
			{
				_media = value;
				lstImages.Items.Clear();
				lstImages.Items.Add(string.Empty);
				MediaInfo info;
				foreach (string media in _media)
				{
					info = new MediaInfo();
					info.Name = Path.GetFileName(media);
					info.Path = media;

					lstImages.Items.Add(info);
				}
			}
		}

		public string Text
		{
			// Stored text uses bare \n, while the text box holds \r\n.
			get { return txtCopy.Text.Replace("\r\n", "\n"); }
			set
			{
				// Existing \r\n pairs are collapsed first so they aren't doubled: "a\r\nb\nc"
				// becomes "a\nb\nc" and then "a\r\nb\r\nc".
				value = value.Replace("\r\n", "\n");
				value = value.Replace("\n", "\r\n");
				txtCopy.Text = value;
			}
		}
		#endregion

		#region Designer code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HtmlEditor));
			this.pnlTools = new System.Windows.Forms.Panel();
			this.lstImages = new System.Windows.Forms.ComboBox();
			this.imgImages = new System.Windows.Forms.PictureBox();
			this.lstTags = new System.Windows.Forms.ComboBox();
			this.txtCopy = new System.Windows.Forms.TextBox();
			this.pnlTools.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlTools
			// 
			this.pnlTools.BackColor = System.Drawing.SystemColors.ControlDark;
			this.pnlTools.Controls.Add(this.lstImages);
			this.pnlTools.Controls.Add(this.imgImages);
			this.pnlTools.Controls.Add(this.lstTags);
			this.pnlTools.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlTools.Location = new System.Drawing.Point(0, 255);
			this.pnlTools.Name = "pnlTools";
			this.pnlTools.Size = new System.Drawing.Size(265, 33);
			// 
			// lstImages
			// 
			this.lstImages.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lstImages.Location = new System.Drawing.Point(110, 9);
			this.lstImages.Name = "lstImages";
			this.lstImages.Size = new System.Drawing.Size(84, 20);
			this.lstImages.TabIndex = 4;
			this.lstImages.SelectedIndexChanged += new System.EventHandler(this.lstImages_SelectedIndexChanged);
			// 
			// imgImages
			// 
			this.imgImages.Image = ((System.Drawing.Image)(resources.GetObject("imgImages.Image")));
			this.imgImages.Location = new System.Drawing.Point(88, 11);
			this.imgImages.Name = "imgImages";
			this.imgImages.Size = new System.Drawing.Size(16, 16);
			// 
			// lstTags
			// 
			this.lstTags.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lstTags.Items.Add("");
			this.lstTags.Items.Add("B ");
			this.lstTags.Items.Add("I ");
			this.lstTags.Items.Add("H1 ");
			this.lstTags.Items.Add("H2 ");
			this.lstTags.Items.Add("H3 ");
			this.lstTags.Items.Add("CODE ");
			this.lstTags.Items.Add("HR");
			this.lstTags.Items.Add("UL ");
			this.lstTags.Items.Add("OL ");
			this.lstTags.Items.Add("BR");
			this.lstTags.Location = new System.Drawing.Point(3, 9);
			this.lstTags.Name = "lstTags";
			this.lstTags.Size = new System.Drawing.Size(73, 20);
			this.lstTags.TabIndex = 2;
			this.lstTags.SelectedIndexChanged += new System.EventHandler(this.lstTags_SelectedIndexChanged);
			// 
			// txtCopy
			// 
			this.txtCopy.Dock = System.Windows.Forms.DockStyle.Top;
			this.txtCopy.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtCopy.Location = new System.Drawing.Point(0, 0);
			this.txtCopy.Multiline = true;
			this.txtCopy.Name = "txtCopy";
			this.txtCopy.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtCopy.Size = new System.Drawing.Size(265, 258);
			this.txtCopy.TabIndex = 1;
			// 
			// HtmlEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.txtCopy);
			this.Controls.Add(this.pnlTools);
			this.Name = "HtmlEditor";
			this.Size = new System.Drawing.Size(265, 288);
			this.pnlTools.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		private System.Windows.Forms.Panel pnlTools;
		private System.Windows.Forms.TextBox txtCopy;
		private System.Windows.Forms.ComboBox lstTags;
		private System.Windows.Forms.PictureBox imgImages;
		private System.Windows.Forms.ComboBox lstImages;

		#endregion

		#endregion
		#region Private properties
		private List<string> _media;
		#endregion

		public HtmlEditor()
		{
			InitializeComponent();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The text box is docked to the top, so its height is set by hand to leave room for
			// the toolbar docked below.
			txtCopy.Height = this.Height - pnlTools.Height;
		}

		// Inserts text before and after the current selection in the copy box.
		public void InsertAroundSelection(string before, string after)
		{
			int start = txtCopy.SelectionStart;
			// end is where the selection ends once before has been inserted: in "hello world" with
			// "world" selected (start 6, length 5) and before "<b>", end is 6+5+3 = 14, so the two
			// inserts give "hello <b>world</b>".
			int end = txtCopy.SelectionStart + txtCopy.SelectionLength + before.Length;

			if (start == 0 && txtCopy.SelectionLength == 0)
			{
				// Insert at start
				txtCopy.Text = before + after + txtCopy.Text;
			}
			else
			{
				// Nice and neat insert
				txtCopy.Text = txtCopy.Text.Insert(start, before);
				txtCopy.Text = txtCopy.Text.Insert(end, after);
			}
		}

		#region Event handlers

		/// <summary>
		/// Entries ending in a space become an open and close pair around the selection ("B " gives
		/// &lt;b&gt; and &lt;/b&gt;); the others become one self-closing tag ("HR" gives
		/// &lt;hr/&gt;). Index 0 is the blank entry, so resetting to it re-fires this handler
		/// without effect and lets the same tag be picked again.
		/// </summary>
		private void lstTags_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lstTags.SelectedIndex > 0)
			{
				string tag = lstTags.Text.ToLower();
				// This is an actual tag
				// First, see if it's got a closing counterpart
				string before, after;
				if (tag.EndsWith(" "))
				{
					after = "</" + tag.Trim() + ">";
					before = "<" + tag.Trim() + ">";
				}
				else
				{
					before = "<" + tag.Trim() + "/>";
					after = string.Empty;
				}

				InsertAroundSelection(before, after);

				lstTags.SelectedIndex = 0;
			}
		}

		private void lstImages_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lstImages.SelectedIndex > 0)
			{
				// The number is the position in Media, one less than the drop-down index because
				// of the blank first entry: picking index 2 inserts {img:1} for Media[1].
				string before = "<img src='{img:" + (lstImages.SelectedIndex - 1).ToString() + "}' alt=''/>";
				InsertAroundSelection(before, string.Empty);

				lstImages.SelectedIndex = 0;
			}
		}
		#endregion
		/// <summary>
		/// Drop-down entry for one media file; ToString makes the list show the file name part of
		/// Path.
		/// </summary>
		public class MediaInfo
		{
			public string Path;
			public string Name;

			public override string ToString()
			{
				return Name;
			}
		}
	}
}
