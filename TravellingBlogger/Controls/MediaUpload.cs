/*
 * Image picker that lists documents, starting in My Pictures under the personal folder, above a
 * choice of what to do with the picked image. Activating a document records its path and asks for
 * confirmation; on Yes the checked radio button becomes a MediaAction and the Upload event fires.
 * Handlers of Upload then read UploadedPath and UploadAction.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.WindowsCE.Forms;

namespace TravellingBlogger.Controls
{
	public class MediaUpload : UserControl
	{
		#region Public enums
		public enum MediaAction
		{
			InsertFull, InsertLink, Nothing
		}
		#endregion
		#region Designer code

		private IContainer components;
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
			this.ctlFileList = new Microsoft.WindowsCE.Forms.DocumentList();
			this.pnlOptions = new System.Windows.Forms.Panel();
			this.optNothing = new System.Windows.Forms.RadioButton();
			this.optHyperlink = new System.Windows.Forms.RadioButton();
			this.optFullSize = new System.Windows.Forms.RadioButton();
			this.pnlOptions.SuspendLayout();
			this.SuspendLayout();
			// 
			// ctlFileList
			// 
			this.ctlFileList.Dock = System.Windows.Forms.DockStyle.Top;
			this.ctlFileList.Location = new System.Drawing.Point(0, 0);
			this.ctlFileList.Name = "ctlFileList";
			this.ctlFileList.Size = new System.Drawing.Size(289, 232);
			this.ctlFileList.TabIndex = 0;
			this.ctlFileList.DocumentActivated += new Microsoft.WindowsCE.Forms.DocumentListEventHandler(this.ctlFileList_DocumentActivated);
			// 
			// pnlOptions
			// 
			this.pnlOptions.BackColor = System.Drawing.SystemColors.Control;
			this.pnlOptions.Controls.Add(this.optNothing);
			this.pnlOptions.Controls.Add(this.optHyperlink);
			this.pnlOptions.Controls.Add(this.optFullSize);
			this.pnlOptions.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlOptions.Location = new System.Drawing.Point(0, 254);
			this.pnlOptions.Name = "pnlOptions";
			this.pnlOptions.Size = new System.Drawing.Size(289, 83);
			// 
			// optNothing
			// 
			this.optNothing.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.optNothing.Location = new System.Drawing.Point(3, 58);
			this.optNothing.Name = "optNothing";
			this.optNothing.Size = new System.Drawing.Size(86, 20);
			this.optNothing.TabIndex = 6;
			this.optNothing.Text = "Do nothing";
			// 
			// optHyperlink
			// 
			this.optHyperlink.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.optHyperlink.Location = new System.Drawing.Point(3, 32);
			this.optHyperlink.Name = "optHyperlink";
			this.optHyperlink.Size = new System.Drawing.Size(267, 20);
			this.optHyperlink.TabIndex = 4;
			this.optHyperlink.Text = "Hyperlink the selected item to this image";
			// 
			// optFullSize
			// 
			this.optFullSize.Checked = true;
			this.optFullSize.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.optFullSize.Location = new System.Drawing.Point(3, 6);
			this.optFullSize.Name = "optFullSize";
			this.optFullSize.Size = new System.Drawing.Size(215, 20);
			this.optFullSize.TabIndex = 1;
			this.optFullSize.Text = "Insert the full size image into the editor";
			// 
			// MediaUpload
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.pnlOptions);
			this.Controls.Add(this.ctlFileList);
			this.Name = "MediaUpload";
			this.Size = new System.Drawing.Size(289, 337);
			this.pnlOptions.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		private Microsoft.WindowsCE.Forms.DocumentList ctlFileList;
		private System.Windows.Forms.Panel pnlOptions;
		private System.Windows.Forms.RadioButton optFullSize;
		private System.Windows.Forms.RadioButton optHyperlink;
		private System.Windows.Forms.RadioButton optNothing;

		#endregion

		#endregion
		#region Private Fields
		/// <summary>
		/// Stays Nothing until a confirmed upload sets it from the radio buttons.
		/// </summary>
		private MediaAction _uploadAction = MediaAction.Nothing;
		private string _uploadedPath;

		#endregion
		public MediaUpload()
		{
			InitializeComponent();

			ctlFileList.SelectedDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My Pictures";
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The list is docked to the top, so its height is set to leave room for the options
			// panel docked at the bottom.
			ctlFileList.Height = this.Height - pnlOptions.Height;
		}

		public event EventHandler Upload;
		protected virtual void OnUpload()
		{
			if (Upload != null)
			{
				Upload(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// The path is kept even when the user answers No or Cancel; only Yes updates UploadAction
		/// and raises Upload. The three radio buttons share one panel, and the checks are tested in
		/// turn, so the checked button decides the action.
		/// </summary>
		private void ctlFileList_DocumentActivated(object sender, DocumentListEventArgs e)
		{
			_uploadedPath = e.Path;
			DialogResult dr = MessageBox.Show("Upload " + Path.GetFileName(e.Path) + "?", "Upload",
				MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if (dr == DialogResult.Yes)
			{
				// Work out what we need to do
				if (optFullSize.Checked)
				{
					_uploadAction = MediaAction.InsertFull;
				}
				if (optHyperlink.Checked)
				{
					_uploadAction = MediaAction.InsertLink;
				}
				if (optNothing.Checked)
				{
					_uploadAction = MediaAction.Nothing;
				}

				OnUpload();
			}
		}

		#region Public Properties

		public string UploadedPath
		{
			get { return _uploadedPath; }
			set { _uploadedPath = value; }
		}
		public MediaAction UploadAction
		{
			get { return _uploadAction; }
			set { _uploadAction = value; }
		}
		#endregion
	}
}
