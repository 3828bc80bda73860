/*
 * A Windows CE user control that lists a remote FTP folder beside a local document list and
 * uploads, downloads, renames, deletes and creates entries. A host assigns an IPWorks Ftp
 * component through the Ftp property. Its events fill the remote list, append the protocol trail
 * to the Log tab and drive a centred progress panel. Most remote actions wrap their FTP call
 * between ConnectionManager.Instance.Connect and RequestDisconnect. Transfers share _filetransfer,
 * _name, _size and _error: the upload and download methods set them before starting, and the
 * transfer event handlers read and reset them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using TravellingBlogger.API;

namespace TravellingBlogger.Controls
{
	/// <summary>
	/// Handler shape for InfoMessage, which carries short status text such as "Please wait..." and
	/// "Ready".
	/// </summary>
	public delegate void FtpInfoMessage(object sender, string message);

	public class FTPDisplay : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Indices into ctlImagelist; they must match the order in which InitializeComponent adds
		/// the three images.
		/// </summary>
		private const int IMAGE_UP		= 0;
		private const int IMAGE_FOLDER  = 1;
		private const int IMAGE_FILE	= 2;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList ctlImagelist;
		private System.Windows.Forms.TextBox txtMessages;
		private System.Windows.Forms.ContextMenu ctlFileMenu;
		private System.Windows.Forms.MenuItem mnuRename;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.MenuItem mnuDownload;
		private System.Windows.Forms.TabControl ctlFTPTabs;
		private System.Windows.Forms.TabPage ctlFilePage;
		private System.Windows.Forms.ListView ctlFileList;
		private System.Windows.Forms.ColumnHeader colFileName;
		private System.Windows.Forms.ColumnHeader colSize;
		private System.Windows.Forms.TabPage ctlLogPage;
		private Microsoft.WindowsCE.Forms.DocumentList ctlLocalFiles;
		private System.Windows.Forms.Panel ctlProgressPanel;
		private System.Windows.Forms.Label lblProgress;
		private System.Windows.Forms.ProgressBar ctlProgress;
		private System.Windows.Forms.Button btnCancel;

		private nsoftware.IPWorks.Ftp	_ftp;
		/// <summary>
		/// Byte total of the current transfer, set by BeginProgress. UpdateProgress divides by it,
		/// and after an upload it is written into the file's row.
		/// </summary>
		private long					_size;
		/// <summary>
		/// Remote name of the file being uploaded, read by Ftp_OnEndTransfer to update or add its
		/// row; downloads set it to null so the list is left alone.
		/// </summary>
		private string					_name;
		/// <summary>
		/// True from the start of an upload or download until its end event, EndProgress or Cancel;
		/// it gates progress updates and Abort.
		/// </summary>
		private bool					_filetransfer;
		/// <summary>
		/// Set by Ftp_OnError so that Ftp_OnEndTransfer skips the list update for a failed
		/// transfer; cleared at the end of every end-transfer event.
		/// </summary>
		private bool					_error = false;
		private bool					_showFeedback = true;

		public event FtpInfoMessage InfoMessage;

		/// <summary>
		/// Attached to each remote row's Tag; Item points back to that row so a handler holding
		/// only the details can remove or rename it.
		/// </summary>
		private class FileDetails
		{
			public string FileName;
			public bool IsDir;
			public long  Size;
			public ListViewItem Item;
		}

		public FTPDisplay()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FTPDisplay));
			this.ctlImagelist = new System.Windows.Forms.ImageList();
			this.txtMessages = new System.Windows.Forms.TextBox();
			this.ctlFileMenu = new System.Windows.Forms.ContextMenu();
			this.mnuRename = new System.Windows.Forms.MenuItem();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.mnuDownload = new System.Windows.Forms.MenuItem();
			this.ctlFTPTabs = new System.Windows.Forms.TabControl();
			this.ctlFilePage = new System.Windows.Forms.TabPage();
			this.ctlProgressPanel = new System.Windows.Forms.Panel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblProgress = new System.Windows.Forms.Label();
			this.ctlProgress = new System.Windows.Forms.ProgressBar();
			this.ctlLocalFiles = new Microsoft.WindowsCE.Forms.DocumentList();
			this.ctlFileList = new System.Windows.Forms.ListView();
			this.colFileName = new System.Windows.Forms.ColumnHeader();
			this.colSize = new System.Windows.Forms.ColumnHeader();
			this.ctlLogPage = new System.Windows.Forms.TabPage();
			this.ctlFTPTabs.SuspendLayout();
			this.ctlFilePage.SuspendLayout();
			this.ctlProgressPanel.SuspendLayout();
			this.ctlLogPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// ctlImagelist
			// 
			this.ctlImagelist.Images.Clear();
			this.ctlImagelist.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.ctlImagelist.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.ctlImagelist.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			// 
			// txtMessages
			// 
			this.txtMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtMessages.Location = new System.Drawing.Point(0, 0);
			this.txtMessages.Multiline = true;
			this.txtMessages.Name = "txtMessages";
			this.txtMessages.ReadOnly = true;
			this.txtMessages.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtMessages.Size = new System.Drawing.Size(312, 304);
			this.txtMessages.TabIndex = 1;
			this.txtMessages.WordWrap = false;
			// 
			// ctlFileMenu
			// 
			this.ctlFileMenu.MenuItems.Add(this.mnuRename);
			this.ctlFileMenu.MenuItems.Add(this.mnuDelete);
			this.ctlFileMenu.MenuItems.Add(this.mnuDownload);
			this.ctlFileMenu.Popup += new System.EventHandler(this.ctlFileMenu_Popup);
			// 
			// mnuRename
			// 
			this.mnuRename.Text = "Rename";
			this.mnuRename.Click += new System.EventHandler(this.mnuRename_Click);
			// 
			// mnuDelete
			// 
			this.mnuDelete.Text = "Delete";
			this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
			// 
			// mnuDownload
			// 
			this.mnuDownload.Text = "Download";
			this.mnuDownload.Click += new System.EventHandler(this.mnuDownload_Click);
			// 
			// ctlFTPTabs
			// 
			this.ctlFTPTabs.Controls.Add(this.ctlFilePage);
			this.ctlFTPTabs.Controls.Add(this.ctlLogPage);
			this.ctlFTPTabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlFTPTabs.Location = new System.Drawing.Point(0, 0);
			this.ctlFTPTabs.Name = "ctlFTPTabs";
			this.ctlFTPTabs.SelectedIndex = 0;
			this.ctlFTPTabs.Size = new System.Drawing.Size(320, 330);
			this.ctlFTPTabs.TabIndex = 3;
			// 
			// ctlFilePage
			// 
			this.ctlFilePage.Controls.Add(this.ctlProgressPanel);
			this.ctlFilePage.Controls.Add(this.ctlLocalFiles);
			this.ctlFilePage.Controls.Add(this.ctlFileList);
			this.ctlFilePage.Location = new System.Drawing.Point(0, 0);
			this.ctlFilePage.Name = "ctlFilePage";
			this.ctlFilePage.Size = new System.Drawing.Size(320, 307);
			this.ctlFilePage.Text = "Files";
			// 
			// ctlProgressPanel
			// 
			this.ctlProgressPanel.BackColor = System.Drawing.SystemColors.Control;
			this.ctlProgressPanel.Controls.Add(this.btnCancel);
			this.ctlProgressPanel.Controls.Add(this.lblProgress);
			this.ctlProgressPanel.Controls.Add(this.ctlProgress);
			this.ctlProgressPanel.Location = new System.Drawing.Point(58, 35);
			this.ctlProgressPanel.Name = "ctlProgressPanel";
			this.ctlProgressPanel.Size = new System.Drawing.Size(208, 52);
			this.ctlProgressPanel.Visible = false;
			this.ctlProgressPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.ctlProgressPanel_Paint);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.Color.Red;
			this.btnCancel.Location = new System.Drawing.Point(151, 3);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(54, 22);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblProgress
			// 
			this.lblProgress.Location = new System.Drawing.Point(6, 4);
			this.lblProgress.Name = "lblProgress";
			this.lblProgress.Size = new System.Drawing.Size(147, 20);
			// 
			// ctlProgress
			// 
			this.ctlProgress.Location = new System.Drawing.Point(3, 27);
			this.ctlProgress.Name = "ctlProgress";
			this.ctlProgress.Size = new System.Drawing.Size(202, 20);
			// 
			// ctlLocalFiles
			// 
			this.ctlLocalFiles.Dock = System.Windows.Forms.DockStyle.Top;
			this.ctlLocalFiles.Location = new System.Drawing.Point(0, 118);
			this.ctlLocalFiles.Name = "ctlLocalFiles";
			this.ctlLocalFiles.Size = new System.Drawing.Size(320, 131);
			this.ctlLocalFiles.TabIndex = 5;
			this.ctlLocalFiles.DocumentActivated += new Microsoft.WindowsCE.Forms.DocumentListEventHandler(this.ctlLocalFiles_DocumentActivated);
			this.ctlLocalFiles.SelectedDirectoryChanged += new System.EventHandler(this.ctlLocalFiles_SelectedDirectoryChanged);
			// 
			// ctlFileList
			// 
			this.ctlFileList.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.ctlFileList.Columns.Add(this.colFileName);
			this.ctlFileList.Columns.Add(this.colSize);
			this.ctlFileList.ContextMenu = this.ctlFileMenu;
			this.ctlFileList.Dock = System.Windows.Forms.DockStyle.Top;
			this.ctlFileList.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.ctlFileList.FullRowSelect = true;
			this.ctlFileList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.ctlFileList.Location = new System.Drawing.Point(0, 0);
			this.ctlFileList.Name = "ctlFileList";
			this.ctlFileList.Size = new System.Drawing.Size(320, 118);
			this.ctlFileList.SmallImageList = this.ctlImagelist;
			this.ctlFileList.TabIndex = 3;
			this.ctlFileList.View = System.Windows.Forms.View.Details;
			this.ctlFileList.ItemActivate += new System.EventHandler(this.ctlFileList_ItemActivate);
			// 
			// colFileName
			// 
			this.colFileName.Text = "Name";
			this.colFileName.Width = 150;
			// 
			// colSize
			// 
			this.colSize.Text = "Size";
			this.colSize.Width = 60;
			// 
			// ctlLogPage
			// 
			this.ctlLogPage.Controls.Add(this.txtMessages);
			this.ctlLogPage.Location = new System.Drawing.Point(0, 0);
			this.ctlLogPage.Name = "ctlLogPage";
			this.ctlLogPage.Size = new System.Drawing.Size(312, 304);
			this.ctlLogPage.Text = "Log";
			// 
			// FTPDisplay
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.ctlFTPTabs);
			this.Name = "FTPDisplay";
			this.Size = new System.Drawing.Size(320, 330);
			this.ctlFTPTabs.ResumeLayout(false);
			this.ctlFilePage.ResumeLayout(false);
			this.ctlProgressPanel.ResumeLayout(false);
			this.ctlLogPage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public bool ShowFeedback
		{
			get
			{
				return _showFeedback;
			}
			set
			{
				// Turning feedback off also drops any wait cursor currently shown.
				_showFeedback = value;
				if (!_showFeedback)
					Cursor.Current = Cursors.Default;
			}
		}

		public nsoftware.IPWorks.Ftp Ftp
		{
			get 
			{ 
				return _ftp; 
			}
			set
			{
				// Forces binary mode and subscribes this control's handlers, so the list, log and
				// progress panel work only after this setter runs.
				_ftp = value;
				
				_ftp.TransferMode = nsoftware.IPWorks.FtpTransferModes.tmBinary;
				_ftp.OnError += new nsoftware.IPWorks.Ftp.OnErrorHandler(Ftp_OnError);
				_ftp.OnDirList += new nsoftware.IPWorks.Ftp.OnDirListHandler(Ftp_OnDirList);
				_ftp.OnStartTransfer += new nsoftware.IPWorks.Ftp.OnStartTransferHandler(Ftp_OnStartTransfer);
				_ftp.OnEndTransfer += new nsoftware.IPWorks.Ftp.OnEndTransferHandler(Ftp_OnEndTransfer);
				_ftp.OnTransfer +=new nsoftware.IPWorks.Ftp.OnTransferHandler(Ftp_OnTransfer);
				_ftp.OnPITrail += new nsoftware.IPWorks.Ftp.OnPITrailHandler(Ftp_OnPITrail);

				OnLocalFolderChanged();
			}
		}

		public string LocalFolder
		{
			get 
			{ 
				return ctlLocalFiles.SelectedDirectory; 
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);

			// Example: at height 330 with a 118-pixel file list, the local list gets 330 - 118 -
			// 20 = 192 pixels.
			ctlLocalFiles.Height = this.Height - ctlFileList.Height - 20;
			// Centres the 208 by 52 panel horizontally ((320 - 208) / 2 = 56) and lifts it 100
			// pixels above vertical centre ((330 - 52) / 2 - 100 = 39).
			ctlProgressPanel.Top = (this.Height - ctlProgressPanel.Height) / 2 - 100;
			ctlProgressPanel.Left = (this.Width - ctlProgressPanel.Width) / 2;
		}

		protected void OnInfoMessage(string message)
		{
			if (InfoMessage != null)
				InfoMessage(this, message);
		}

		#region FTP Event Handlers

		private void Ftp_OnPITrail(object sender, nsoftware.IPWorks.FtpPITrailEventArgs e)
		{
			// Appends each protocol line to the Log tab and moves the caret to the end so the
			// newest line scrolls into view.
			txtMessages.Text += e.Message + "\r\n";
			txtMessages.SelectionStart = txtMessages.Text.Length;
			txtMessages.ScrollToCaret();
		}

		private void Ftp_OnTransfer(object sender, nsoftware.IPWorks.FtpTransferEventArgs e)
		{
			if (_filetransfer) 
			{
				UpdateProgress(e.BytesTransferred);
				// Pumps pending UI messages so the progress bar repaints and the Cancel button can
				// be clicked while the transfer runs.
				Application.DoEvents();
			}
		}

		private void Ftp_OnEndTransfer(object sender, nsoftware.IPWorks.FtpEndTransferEventArgs e)
		{
			if (_filetransfer) 
			{
				_filetransfer = false;
				EndProgress();
			
				// For uploads, an existing row with the same name gets the new size. Otherwise a
				// file row is added, so the list reflects the upload without being fetched again.
				if (_name != null && !_error)
				{
					bool found = false;
					foreach(ListViewItem item in ctlFileList.Items)
					{
						if (item.Text == _name)
						{
							item.SubItems[1].Text = _size.ToString();
							FileDetails details = (FileDetails)item.Tag;
							details.Size = _size;
							found = true;
						}
					}
					if (!found)
						AddRemoteItem(_name, false, _size);
					_name = null;
				}
			}
			
			OnInfoMessage("Ready");
			Application.DoEvents();

			_error = false;
		}

		private void Ftp_OnStartTransfer(object sender, nsoftware.IPWorks.FtpStartTransferEventArgs e)
		{
			OnInfoMessage("Please wait...");
			Application.DoEvents();
		}

		/// <summary>
		/// Called once per directory entry during ListDirectoryLong; RefreshFileList clears the
		/// list first so entries are not duplicated.
		/// </summary>
		private void Ftp_OnDirList(object sender, nsoftware.IPWorks.FtpDirListEventArgs e)
		{
			AddRemoteItem(e.FileName, e.IsDir, e.FileSize);
		}

		private void ShowError(Exception ex)
		{
			Cursor.Current = Cursors.Default;
			MessageBox.Show(Utilities.FormatMessage(ex), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		private void Ftp_OnError(object sender, nsoftware.IPWorks.FtpErrorEventArgs e)
		{
			_error = true;
			MessageBox.Show(e.Description, "FTP error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		#endregion

		public void RefreshFileList()
		{
			// Thrown outside the try, so the caller sees it instead of a message box.
			if (_ftp == null)
			{
				throw (new InvalidOperationException());
			}

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				
				ConnectionManager.Instance.Connect();

				// Clears a name left by an earlier transfer or rename before listing the current
				// remote path.
				_ftp.RemoteFile = string.Empty;
				ctlFileList.Items.Clear();
				_ftp.ListDirectoryLong();
			}
			catch(Exception ex)
			{
				ShowError(ex);
			}
			finally
			{
				ConnectionManager.Instance.RequestDisconnect();
				Cursor.Current = Cursors.Default;
			}
		}

		
		private void ctlFileList_ItemActivate(object sender, EventArgs e)
		{
			ListViewItem item = ctlFileList.FocusedItem;
			FileDetails details = item.Tag as FileDetails;
			// Only directory rows navigate. Names such as ".." are passed to RemotePath as they
			// are, and the nested Connect and RequestDisconnect calls in RefreshFileList run
			// inside this pair.
			if (details != null && details.IsDir)
			{
				try
				{
					Cursor.Current = Cursors.WaitCursor;
				
					ConnectionManager.Instance.Connect();

					_ftp.RemotePath = details.FileName;
					RefreshFileList();
				}
				catch(Exception ex)
				{
					ShowError(ex);
				}
				finally
				{
					ConnectionManager.Instance.RequestDisconnect();
					Cursor.Current = Cursors.Default;
				}
			}
		}

		private void UploadFile(string file)
		{
			FileInfo fileInfo = new FileInfo(file);
			
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				
				ConnectionManager.Instance.Connect();

				_filetransfer = true;
				// Only the file name goes to the server, so the file lands in the current remote
				// directory.
				_name = Path.GetFileName(file);
				 
				_ftp.LocalFile = file;
				_ftp.RemoteFile =_name;

				// Must run before Upload so _size holds the local length for progress and the row
				// update.
				BeginProgress("Uploading...", fileInfo.Length);		
				_ftp.Upload();
			}
			catch(Exception ex)
			{
				// Restores the lists and hides the panel when the upload throws; an error reported
				// by event instead goes through Ftp_OnError.
				EndProgress();
				ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
				ConnectionManager.Instance.RequestDisconnect();
			}
		}

		private void UploadDirectory(string path)
		{
			// Uploads only the files directly in the folder, not its subfolders; each upload is
			// bracketed by an extra Connect and RequestDisconnect pair around UploadFile's own.
			string[] files = Directory.GetFiles(path);

			foreach(string file in files)
			{
				try
				{
					ConnectionManager.Instance.Connect();
	
					UploadFile(file);
				}
				finally
				{
					ConnectionManager.Instance.RequestDisconnect();
				}
			}
		}

		public void UploadAll()
		{
			string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal );
			// SelectedDirectory is relative to the Personal folder, as in mnuDownload_Click.
			UploadDirectory(personal + "\\" + ctlLocalFiles.SelectedDirectory);
			// Clears the last uploaded name so later listings are not narrowed by it.
			_ftp.RemoteFile = string.Empty;
			
		}

		private void ctlLocalFiles_DocumentActivated(object sender, Microsoft.WindowsCE.Forms.DocumentListEventArgs e)
		{
			string file = e.Path;
			
			// Only Yes uploads; No and Cancel both do nothing.
			if (MessageBox.Show("Upload " + Path.GetFileName(file) + "?", "Upload",
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				UploadFile(file);
			}
		}

		
		private void BeginProgress(string action, long max)
		{
			// Disables both lists so no other file action can start mid-transfer; the bar is a 0
			// to 100 percentage scale.
			ctlLocalFiles.Enabled = false;
			ctlFileList.Enabled = false;
			ctlProgressPanel.Visible = true;
			ctlProgress.Value = 0;
			ctlProgress.Maximum = 100;
			lblProgress.Text = action;
			_size = max;
		}

		private void UpdateProgress(long value)
		{
			// Example: 500 of 2000 bytes gives 500 * 100 / 2000 = 25. A zero total shows 100, and
			// counts beyond the total are capped at 100.
			long result = _size > 0 ? value * 100 / _size : 100;
			if (result > 100)
				result = 100;
			ctlProgress.Value = (int)result;
		}

		private void EndProgress()
		{
			ctlLocalFiles.Enabled = true;
			ctlFileList.Enabled = true;
			ctlProgressPanel.Visible = false;
			// Also clears the transfer flag, so calling this after a transfer has ended changes
			// nothing further.
			_filetransfer = false;
		}

		private void ctlLocalFiles_SelectedDirectoryChanged(object sender, EventArgs e)
		{
			OnLocalFolderChanged();
		}

		public event EventHandler LocalFolderChanged;

		protected void OnLocalFolderChanged()
		{
			if (LocalFolderChanged != null)
				LocalFolderChanged(this, EventArgs.Empty);
		}

		private void mnuDelete_Click(object sender, EventArgs e)
		{
			FileDetails details = (FileDetails)ctlFileList.FocusedItem.Tag;

			string name = details.FileName;

			if (MessageBox.Show("Delete " + name + "?", "Delete",
				MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
				MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				try
				{
					ConnectionManager.Instance.Connect();

					Cursor.Current = Cursors.WaitCursor;

					// Directories and files need different FTP commands; the row is removed only
					// if that command did not throw.
					if (details.IsDir)
						_ftp.RemoveDirectory(name);
					else
						_ftp.DeleteFile(name);

					ctlFileList.Items.Remove(details.Item);
				}
				catch(Exception ex)
				{
					ShowError(ex);
				}
				finally
				{
					Cursor.Current = Cursors.Default;
					ConnectionManager.Instance.RequestDisconnect();
				}
			}
		}

		public void MakeDirectory()
		{
			string name = Microsoft.VisualBasic.Interaction.InputBox("Enter the name of the new directory", "New directory", string.Empty, -1, -1);

			// Whitespace-only input is treated like an empty name and creates nothing.
			name = name.Trim();

			if (name != string.Empty)
			{
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					
					ConnectionManager.Instance.Connect();

					_ftp.MakeDirectory(name);
					// Adds the new folder row directly with size 0 instead of listing the
					// directory again.
					AddRemoteItem(name, true, 0);
				}
				catch(Exception ex)
				{
					ShowError(ex);
				}
				finally
				{
                    ConnectionManager.Instance.RequestDisconnect();
					Cursor.Current = Cursors.Default;
				}			
			}
		}

		private void AddRemoteItem(string name, bool isFolder, long size)
		{
			ListViewItem item = new ListViewItem(new string[] {name, size.ToString()});
			if (isFolder)
				item.ImageIndex = IMAGE_FOLDER;
			else
				item.ImageIndex = IMAGE_FILE;

			FileDetails details = new FileDetails();
			details.IsDir = isFolder;
			details.FileName = name;
			details.Size = size;
			details.Item = item;
			item.Tag = details;
			ctlFileList.Items.Add(item);
		}

		private void ctlProgressPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Pen pen = new Pen(SystemColors.ActiveBorder);
			// Width - 1 and Height - 1 keep the one-pixel border inside the panel, since
			// DrawRectangle covers one pixel more than its size.
			e.Graphics.DrawRectangle(pen, 0, 0, ctlProgressPanel.Width - 1, ctlProgressPanel.Height - 1);
			pen.Dispose();
		}

		private void mnuRename_Click(object sender, EventArgs e)
		{
			FileDetails details = (FileDetails)ctlFileList.FocusedItem.Tag;

			// RenameFile renames whatever RemoteFile names, so the old name is set before the new
			// one is asked for.
			_ftp.RemoteFile = details.FileName;

			string name = details.FileName;
			name = Microsoft.VisualBasic.Interaction.InputBox("Enter the name of the new directory", "New directory", name, -1, -1);

			name = name.Trim();

			if (name != string.Empty)
			{
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					
					ConnectionManager.Instance.Connect();

					_ftp.RenameFile(name);
					// The row is updated only after the server accepted the rename.
					details.FileName = name;
					details.Item.Text = name;
				}
				catch(Exception ex)
				{
					ShowError(ex);
				}
				finally
				{
                    ConnectionManager.Instance.RequestDisconnect();
					Cursor.Current = Cursors.Default;
				}			
			}
		}

		private void ctlFileMenu_Popup(object sender, EventArgs e)
		{
			// With no row focused, as in an empty folder, there is no file to act on.
			if (ctlFileList.FocusedItem == null)
			{
				mnuDelete.Enabled = false;
				mnuDownload.Enabled = false;
				mnuRename.Enabled = false;
				return;
			}
			FileDetails details = (FileDetails)(ctlFileList.FocusedItem.Tag);
			
			// The "." and ".." entries cannot be acted on, and directories cannot be downloaded.
			if (details.FileName == "." || details.FileName == "..")
			{
				mnuDelete.Enabled = false;
				mnuDownload.Enabled = false;
				mnuRename.Enabled = false;
			}
			else
			{
				mnuDelete.Enabled = true;
				mnuDownload.Enabled = !details.IsDir;
				mnuRename.Enabled = true;
			}
		}

		private void mnuDownload_Click(object sender, EventArgs e)
		{
			FileDetails details = (FileDetails)ctlFileList.FocusedItem.Tag;

            try
			{
                Cursor.Current = Cursors.WaitCursor;

                ConnectionManager.Instance.Connect();

                // Builds Personal\[SelectedDirectory\]FileName; the middle part is skipped when no
                // subfolder is selected.
                string localTo = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                localTo += "\\";
                if (ctlLocalFiles.SelectedDirectory != string.Empty)
                {
                    localTo += ctlLocalFiles.SelectedDirectory;
                    localTo += "\\";
                }

                // The server-supplied name is appended to a local path, so anything that is not a
                // bare file name is refused before it is used.
                if (!IsPlainFileName(details.FileName))
                    throw new IOException("Invalid file name: " + details.FileName);

                localTo += details.FileName;

                if (File.Exists(localTo))
                {
                    if (MessageBox.Show("File " + details.FileName + " already exists. Overwrite the file?", "Overwrite",
                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                        return;
                }

                // Overwrite is forced because the user either confirmed replacement or no file
                // exists there.
                _ftp.Overwrite = true;
                _ftp.LocalFile = localTo;
                _ftp.RemoteFile = details.FileName;
                // A null name tells Ftp_OnEndTransfer not to touch the remote list after a
                // download.
                _name = null;

                _filetransfer = true;
                BeginProgress("Downloading...", details.Size);
                _ftp.Download();
            }
            catch (Exception ex)
            {
                EndProgress();
                ShowError(ex);
            }
            finally
            {
                ConnectionManager.Instance.RequestDisconnect();

                Cursor.Current = Cursors.Default;
            }
        }

		private static bool IsPlainFileName(string name)
		{
			if (name == null || name.Length == 0 || name == "." || name == "..")
				return false;
			// Examples: "a.txt" passes, while "../x" and "C:x" fail on their separator or colon,
			// and ".." fails the check above.
			if (name.IndexOfAny(new char[] { '\\', '/', ':' }) >= 0)
				return false;
			return Path.GetFileName(name) == name;
		}

		public void SetPath(string path)
		{
			try
			{
				// Logs on directly when not connected, instead of going through ConnectionManager.
				if (!_ftp.Connected) 
					_ftp.Logon();
				_ftp.RemotePath = path;
			}
			catch(Exception ex)
			{
				ShowError(ex);
			}
		}

		public void Reset()
		{
			try
			{
				if (_ftp.Connected)
				{
					// A busy component is interrupted first so the logoff can proceed; the listing
					// is then reloaded through RefreshFileList.
					if (!_ftp.Idle)
						_ftp.Interrupt();
					_ftp.Logoff();
				}
				RefreshFileList();
			}
			catch(Exception ex)
			{
				ShowError(ex);
			}
		}

		public void Logoff()
		{
			try
			{
				// Tolerates a control with no Ftp assigned and always empties the remote list.
				if (_ftp != null && _ftp.Connected)
				{
					if (!_ftp.Idle)
						_ftp.Interrupt();
					_ftp.Logoff();
				}
				ctlFileList.Items.Clear();
			}
			catch(Exception ex)
			{
				ShowError(ex);
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// Clearing the flag stops later transfer events from updating the progress bar.
			if (_filetransfer)
				_ftp.Abort();
			_filetransfer = false;
		}

		public void Interrupt()
		{
			// Does nothing when no component is assigned, the connection is closed or the
			// component is idle.
			if (_ftp != null && _ftp.Connected)
			{
				if (!_ftp.Idle)
					_ftp.Interrupt();
			}
		}
	}
}
