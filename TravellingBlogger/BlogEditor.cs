/*
 * Edits one blog connection through a form: setting Config copies a BlogConfiguration into the
 * fields, and the fields are written back to that same object only when the Closing handler runs
 * and Validate passes. After saving, Closing stores the config in the registry and can offer to
 * download the blog. Delete and Cancel set a flag before calling Close, so the Closing handler
 * skips validation and saving. Discover asks the config to detect its engine from the home URL and
 * copies the results into the fields. On resize and when the soft input panel is shown or hidden,
 * the field panel is refitted to the space left.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TravellingBlogger.API;
using Microsoft.WindowsCE.Forms;

namespace TravellingBlogger
{
	/// <summary>
	/// Edits one BlogConfiguration in place; Config must be set before the form shows, because its
	/// setter fills the fields.
	/// </summary>
	public class BlogEditor : System.Windows.Forms.Form
	{
        /// <summary>
        /// Null until Config is set; LoadValues, SaveValues, Delete and Discover all dereference
        /// it, so Config must be assigned before any of them runs.
        /// </summary>
        private BlogConfiguration _config;
        /// <summary>
        /// Set by Delete and Cancel so the Closing handler neither validates nor saves.
        /// </summary>
        private bool _ignoreSave;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu ctlMainMenu;
        private System.Windows.Forms.MenuItem mnuDelete;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.Panel ctlContainer;
        private System.Windows.Forms.Button btnDiscover;
        private System.Windows.Forms.Label lblBlogId;
        private System.Windows.Forms.Label lblRPCUrl;
        private System.Windows.Forms.Label lblEngine;
        private System.Windows.Forms.TextBox txtBlogId;
        private System.Windows.Forms.TextBox txtRPCUrl;
        private System.Windows.Forms.ComboBox lstEngine;
        private System.Windows.Forms.Label lblTimeout;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.Label lblHost;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.CheckBox chkSavePassword;
        private System.Windows.Forms.NumericUpDown udTimeout;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.TextBox txtRemoteHost;
        private System.Windows.Forms.TextBox txtName;
        private Microsoft.WindowsCE.Forms.InputPanel ctlInputPanel;
        /// <summary>
        /// InitializeComponent must run before the engine list is filled, because it is what
        /// creates lstEngine.
        /// </summary>
        public BlogEditor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Engine choices come from BlogManager, but the combo box stays editable, so any typed
            // text is also accepted as an engine.
            lstEngine.Items.Clear();
            // Items are added in the array's order, so the drop-down lists engines in the same
            // order as BlogManager.
            foreach (string engine in BlogManager.SUPPORTED_ENGINES)
            {
                lstEngine.Items.Add(engine);
            }
        }

        public BlogConfiguration Config
        {
            get
            { 
                return _config;
            }
            set
            {
                // The object is kept, not copied, so saving changes the caller's instance
                // directly.
                _config = value;
                // Assigning Config again, even the same object, reloads every field and drops any
                // text typed but not yet saved.
                LoadValues();
            }
        }
        /// <summary>
        /// Throws if Config is set to null; udTimeout.Value throws if the stored timeout lies
        /// outside 0..10000.
        /// </summary>
        private void LoadValues()
        {
            txtName.Text = _config.Name;
            txtRemoteHost.Text = _config.RemoteHost;
            txtUsername.Text = _config.UserName;
            txtPassword.Text = _config.Password;
            // The int converts implicitly to the control's decimal Value; the range check is the
            // one the control itself applies.
            udTimeout.Value = _config.Timeout;
            chkSavePassword.Checked = _config.SavePassword;
            // Text is set instead of choosing an item, so a stored engine that is not in the list
            // still shows as typed.
            lstEngine.Text = _config.Engine;
            txtRPCUrl.Text = _config.RPCUrl;
            txtBlogId.Text = _config.BlogID;
        }
        private void ShowError(string message)
        {
            // Modal: the calling handler waits here until the message is dismissed.
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }
        /// <summary>
        /// Checks fields in screen order and reports only the first failure. Both URLs must be
        /// absolute URIs; blank name, user name or engine fail even when they hold only spaces.
        /// </summary>
        private bool Validate()
        {
            if (txtName.Text.Trim() == string.Empty)
            {
                ShowError("Name is a required field.");
                return false;
            }
            // Text without a scheme fails this check because it is not an absolute URI, even when
            // the rest looks like a host name.
            if (!Uri.IsWellFormedUriString(txtRemoteHost.Text, UriKind.Absolute))
            {
                ShowError("Home URL is a required field and must be a valid URI. It must begin with http://.");
                return false;
            }
            if (txtUsername.Text.Trim() == string.Empty)
            {
                ShowError("User name is a required field.");
                return false;
            }
            if (!Uri.IsWellFormedUriString(txtRPCUrl.Text, UriKind.Absolute))
            {
                ShowError("RPC URL is a required field and must be a valid URI. It must begin with http://.");
                return false;
            }
            if (lstEngine.Text.Trim() == string.Empty)
            {
                ShowError("Blog engine is a required field (try auto detect).");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies the text unchanged; trimming is used only while validating.
        /// </summary>
        private void SaveValues()
        {
            _config.Name = txtName.Text;
            _config.RemoteHost = txtRemoteHost.Text;
            _config.UserName = txtUsername.Text;
            _config.Password = txtPassword.Text;
            // The decimal is cast to int. The control keeps its default of no decimal places, so
            // the value is already whole, and the 0..10000 range fits an int.
            _config.Timeout = (int)udTimeout.Value;
            _config.SavePassword = chkSavePassword.Checked;
            _config.Engine = lstEngine.Text;
            _config.RPCUrl = txtRPCUrl.Text;
            _config.BlogID = txtBlogId.Text;
        }




        #region Windows Form Designer generated code
        /// <summary>
        /// InitializeComponent never assigns components, so it stays null and the check keeps
        /// Dispose from throwing.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (components != null)
                {
                    components.Dispose();
                }
            }
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.ctlMainMenu = new System.Windows.Forms.MainMenu();
            this.mnuDelete = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.ctlContainer = new System.Windows.Forms.Panel();
            this.btnDiscover = new System.Windows.Forms.Button();
            this.lblBlogId = new System.Windows.Forms.Label();
            this.lblRPCUrl = new System.Windows.Forms.Label();
            this.lblEngine = new System.Windows.Forms.Label();
            this.txtBlogId = new System.Windows.Forms.TextBox();
            this.txtRPCUrl = new System.Windows.Forms.TextBox();
            this.lstEngine = new System.Windows.Forms.ComboBox();
            this.lblTimeout = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblUsername = new System.Windows.Forms.Label();
            this.lblHost = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.chkSavePassword = new System.Windows.Forms.CheckBox();
            this.udTimeout = new System.Windows.Forms.NumericUpDown();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.txtRemoteHost = new System.Windows.Forms.TextBox();
            this.txtName = new System.Windows.Forms.TextBox();
            this.ctlInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.ctlContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // ctlMainMenu
            // 
            this.ctlMainMenu.MenuItems.Add(this.mnuDelete);
            this.ctlMainMenu.MenuItems.Add(this.mnuCancel);
            // 
            // mnuDelete
            // 
            this.mnuDelete.Text = "Delete";
            this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // ctlContainer
            // 
            this.ctlContainer.AutoScroll = true;
            this.ctlContainer.Controls.Add(this.btnDiscover);
            this.ctlContainer.Controls.Add(this.lblBlogId);
            this.ctlContainer.Controls.Add(this.lblRPCUrl);
            this.ctlContainer.Controls.Add(this.lblEngine);
            this.ctlContainer.Controls.Add(this.txtBlogId);
            this.ctlContainer.Controls.Add(this.txtRPCUrl);
            this.ctlContainer.Controls.Add(this.lstEngine);
            this.ctlContainer.Controls.Add(this.lblTimeout);
            this.ctlContainer.Controls.Add(this.lblPassword);
            this.ctlContainer.Controls.Add(this.lblUsername);
            this.ctlContainer.Controls.Add(this.lblHost);
            this.ctlContainer.Controls.Add(this.lblName);
            this.ctlContainer.Controls.Add(this.chkSavePassword);
            this.ctlContainer.Controls.Add(this.udTimeout);
            this.ctlContainer.Controls.Add(this.txtPassword);
            this.ctlContainer.Controls.Add(this.txtUsername);
            this.ctlContainer.Controls.Add(this.txtRemoteHost);
            this.ctlContainer.Controls.Add(this.txtName);
            this.ctlContainer.Location = new System.Drawing.Point(3, 3);
            this.ctlContainer.Name = "ctlContainer";
            this.ctlContainer.Size = new System.Drawing.Size(234, 262);
            // 
            // btnDiscover
            // 
            this.btnDiscover.Location = new System.Drawing.Point(153, 204);
            this.btnDiscover.Name = "btnDiscover";
            this.btnDiscover.Size = new System.Drawing.Size(72, 22);
            this.btnDiscover.TabIndex = 19;
            this.btnDiscover.Text = "Discover";
            this.btnDiscover.Click += new System.EventHandler(this.btnDiscover_Click);
            // 
            // lblBlogId
            // 
            this.lblBlogId.Location = new System.Drawing.Point(10, 205);
            this.lblBlogId.Name = "lblBlogId";
            this.lblBlogId.Size = new System.Drawing.Size(91, 20);
            this.lblBlogId.Text = "Blog ID";
            // 
            // lblRPCUrl
            // 
            this.lblRPCUrl.Location = new System.Drawing.Point(9, 177);
            this.lblRPCUrl.Name = "lblRPCUrl";
            this.lblRPCUrl.Size = new System.Drawing.Size(91, 20);
            this.lblRPCUrl.Text = "RPC URL";
            // 
            // lblEngine
            // 
            this.lblEngine.Location = new System.Drawing.Point(10, 149);
            this.lblEngine.Name = "lblEngine";
            this.lblEngine.Size = new System.Drawing.Size(90, 20);
            this.lblEngine.Text = "Blog engine";
            // 
            // txtBlogId
            // 
            this.txtBlogId.Location = new System.Drawing.Point(102, 204);
            this.txtBlogId.Name = "txtBlogId";
            this.txtBlogId.Size = new System.Drawing.Size(48, 21);
            this.txtBlogId.TabIndex = 24;
            // 
            // txtRPCUrl
            // 
            this.txtRPCUrl.Location = new System.Drawing.Point(102, 177);
            this.txtRPCUrl.Name = "txtRPCUrl";
            this.txtRPCUrl.Size = new System.Drawing.Size(123, 21);
            this.txtRPCUrl.TabIndex = 23;
            // 
            // lstEngine
            // 
            this.lstEngine.Location = new System.Drawing.Point(102, 149);
            this.lstEngine.Name = "lstEngine";
            this.lstEngine.Size = new System.Drawing.Size(124, 22);
            this.lstEngine.TabIndex = 21;
            // 
            // lblTimeout
            // 
            this.lblTimeout.Location = new System.Drawing.Point(9, 120);
            this.lblTimeout.Name = "lblTimeout";
            this.lblTimeout.Size = new System.Drawing.Size(91, 20);
            this.lblTimeout.Text = "Timeout";
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(10, 93);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(86, 20);
            this.lblPassword.Text = "Password";
            // 
            // lblUsername
            // 
            this.lblUsername.Location = new System.Drawing.Point(10, 66);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(86, 20);
            this.lblUsername.Text = "User name";
            // 
            // lblHost
            // 
            this.lblHost.Location = new System.Drawing.Point(10, 39);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(86, 20);
            this.lblHost.Text = "Home URL";
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(9, 12);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(87, 20);
            this.lblName.Text = "Name";
            // 
            // chkSavePassword
            // 
            this.chkSavePassword.Location = new System.Drawing.Point(102, 231);
            this.chkSavePassword.Name = "chkSavePassword";
            this.chkSavePassword.Size = new System.Drawing.Size(123, 20);
            this.chkSavePassword.TabIndex = 27;
            this.chkSavePassword.Text = "Save password";
            // 
            // udTimeout
            // 
            this.udTimeout.Location = new System.Drawing.Point(102, 120);
            this.udTimeout.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.udTimeout.Name = "udTimeout";
            this.udTimeout.Size = new System.Drawing.Size(123, 22);
            this.udTimeout.TabIndex = 18;
            this.udTimeout.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(102, 93);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(123, 21);
            this.txtPassword.TabIndex = 17;
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(102, 66);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(123, 21);
            this.txtUsername.TabIndex = 16;
            // 
            // txtRemoteHost
            // 
            this.txtRemoteHost.Location = new System.Drawing.Point(102, 39);
            this.txtRemoteHost.Name = "txtRemoteHost";
            this.txtRemoteHost.Size = new System.Drawing.Size(123, 21);
            this.txtRemoteHost.TabIndex = 15;
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(102, 12);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(123, 21);
            this.txtName.TabIndex = 14;
            // 
            // ctlInputPanel
            // 
            this.ctlInputPanel.EnabledChanged += new System.EventHandler(this.ctlInputPanel_EnabledChanged);
            // 
            // BlogEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.ctlContainer);
            this.Menu = this.ctlMainMenu;
            this.MinimizeBox = false;
            this.Name = "BlogEditor";
            this.Text = "TBlogger";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.BlogEditor_Closing);
            this.ctlContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        private void mnuDelete_Click(object sender, EventArgs e)
        {
            // Only Yes deletes; No and Cancel both leave everything untouched.
            if (MessageBox.Show("Delete settings?", "Delete", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                try
                {
                    // The data folder path is taken before the config is deleted, because it is
                    // derived from the config.
                    string path = BlogManager.GetSpecialPath(_config, FolderType.Home);
                    _config.Delete();
                    // The true argument removes the folder together with everything inside it, not
                    // only an empty folder.
                    Directory.Delete(path, true);
                    // Set only after both deletes succeed; if either throws, the form stays open
                    // and closing later goes through the normal save path.
                    _ignoreSave = true;
                    Close();
                }
                catch (Exception ex)
                {
                    ShowError("Could not delete settings:" + Utilities.FormatMessage(ex));
                }
            }
        }

        /// <summary>
        /// Closing through this handler validates, saves to the registry and can offer a sync; a
        /// failed validation keeps the form open so input is not lost.
        /// </summary>
        private void BlogEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Returning early leaves e.Cancel false, so the close goes ahead with no validation
            // and no save.
            if (_ignoreSave)
            {
                return;
            }
            if (Validate())
            {
                try
                {
                    // Fields are copied into the config only after Validate has passed, so a
                    // rejected form never changes the object.
                    SaveValues();
                    _config.SaveToRegistry();
                    // Only Yes starts a sync. No and Cancel both let the form close, and the
                    // settings are already saved at that point.
                    if (MessageBox.Show("Would you like to synchronise your local copy of the blog now?", "Synchronise", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        try
                        {
                            // The wait cursor shows only during the download. The reset below runs
                            // whether the download succeeded or its error was caught.
                            Cursor.Current = Cursors.WaitCursor;
                            BlogManager.DownloadBlog(BlogManager.GetEngine(_config));
                        }
                        catch(Exception ex)
                        {
                            ShowError("Could not synchronise blog:\n" + Utilities.FormatMessage(ex));
                            // A failed sync cancels the close, so the editor stays open even
                            // though the settings are already saved.
                            e.Cancel = true;
                        }
                        Cursor.Current = Cursors.Default;
                    }
                    // Close is called only when the sync did not cancel the close; the flag
                    // keeps it from validating, saving and offering a sync a second time.
                    if (!e.Cancel)
                    {
                        _ignoreSave = true;
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    // A save failure leaves e.Cancel unset, so the form closes with the error
                    // shown and the changes unsaved.
                    ShowError("Could not save settings:" + Utilities.FormatMessage(ex));
                }
            }
            else
            {
                // Cancelling keeps the form open with the typed values, so the user can correct
                // the field Validate reported.
                e.Cancel = true;
            }
        }

        private void mnuCancel_Click(object sender, System.EventArgs e)
        {
            // Field edits are dropped because SaveValues never runs. Anything Discover already
            // wrote into the config stays in that object.
            _ignoreSave = true;
            Close();
        }
        private void btnDiscover_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Discovery writes engine, blog ID and RPC URL into the config itself; these fields
            // are copied back so saving does not overwrite them with older text.
            if (_config.AutoDiscover(txtRemoteHost.Text))
            {
                // Only these three fields are refreshed. Name, host, user name, password and
                // timeout keep whatever the user has typed.
                lstEngine.Text = _config.Engine;
                txtBlogId.Text = _config.BlogID;
                txtRPCUrl.Text = _config.RPCUrl;
            }
            else
            {
                // Shown on a false result from AutoDiscover. The typed fields are left unchanged.
                MessageBox.Show("Sorry. Could not get connection.");
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// base.OnResize runs first, then DoSize refits the panel to the new client size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            DoSize();
        }

        /// <summary>
        /// Showing or hiding the soft input panel changes the free height without resizing the
        /// form, so the panel is refitted here too.
        /// </summary>
        private void ctlInputPanel_EnabledChanged(object sender, System.EventArgs e)
        {
            DoSize();
        }

        /// <summary>
        /// Keeps the field panel above the soft input panel so the field being typed in stays
        /// visible.
        /// </summary>
        private void DoSize()
        {
            try
            {
                // The panel is pinned to the top-left corner and stretched to the full client
                // width. Its AutoScroll lets the fixed-position fields scroll when the height is
                // reduced.
                ctlContainer.Top = 0;
                ctlContainer.Left = 0;
                ctlContainer.Width = this.ClientSize.Width;
                if (ctlInputPanel.Enabled)
                {
                    // For example, a client height of 268 with a 100-high input panel leaves a
                    // 168-high panel.
                    ctlContainer.Height = this.ClientSize.Height - ctlInputPanel.Bounds.Height;
                }
                else
                {
                    // With the input panel hidden, the field panel gets the whole client height.
                    ctlContainer.Height = this.ClientSize.Height;
                }
            }
            catch (System.ObjectDisposedException)
            { }
        }

	}
}
