/*
 * A Windows CE form that edits one blog post in tabbed controls and writes it back to a file when
 * closed. Assigning Post copies the post's fields into the controls. Closing the form validates
 * them, copies them back onto the same post, keeps a one-time ".orig" backup of the existing file,
 * and saves through the engine to Path. Each media upload extends the post's comma-separated
 * MediaFiles, gives the rebuilt list to all three HTML editors, and can insert an image or link
 * placeholder into the editor on the visible copy tab. A flag shared by Cancel and the Closing
 * handler decides whether a close saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;

using TravellingBlogger.API;

namespace TravellingBlogger
{
  public class PostEditor : Form
  {
    /// <summary>
    /// Target file for the save on close. It is written only through Path, which also derives
    /// _origPath.
    /// </summary>
    private string _path;
    private string _origPath;

    /// <summary>
    /// Used for two jobs: writing the post file and supplying the category picker.
    /// </summary>
    private IBlogAPI _engine;
    private Post _post;
    /// <summary>
    /// Once true, the Closing handler returns at once. It is set by Cancel and just before the
    /// close that follows a successful save, and is never cleared.
    /// </summary>
    private bool _ignoreSave;

    #region * Designer
    private Panel ctlContainer;
    private TabControl ctlTabs;
    private TabPage ctlTabCopy;
    private TabPage ctlTabMeta;
    private TabPage ctlTabMedia;
    private InputPanel ctlInputPanel;
    private MainMenu ctlMainMenu;

    private System.ComponentModel.IContainer components;

    private TabPage ctlTabCategories;
    private TextBox txtTitle;
    private DateTimePicker ctlPostDate;
    private CheckBox chkPings;
    private CheckBox chkComments;
    private TextBox txtSlug;
    private Label lblSlug;
    private Label lblPostDate;
    private Label lblTitle;

    private TabControl ctlCopyTabs;
    private TabPage ctlTabMain;
    private TravellingBlogger.Controls.HtmlEditor txtMain;
    private TabPage ctlTabExtended;
    private TravellingBlogger.Controls.HtmlEditor txtExtended;
    private TabPage ctlTabExcerpt;
    private TravellingBlogger.Controls.HtmlEditor txtExcerpt;
    private TravellingBlogger.Controls.MediaUpload ctlMediaUpload;
    private MenuItem mnuCancel;
    private TravellingBlogger.Controls.CategoryPicker ctlCatPicker;
    private DateTimePicker ctlPostTime;
    #endregion

    /// <summary>
    /// Must be set before the form can close with a save, because Closing copies and writes these
    /// paths.
    /// </summary>
    public string Path
    {
      get 
      { 
        return _path; 
      }
      set 
      { 
        _path = value;
        // The backup path always follows Path, for example "p.xml" gives "p.xml.orig".
        _origPath = _path + ".orig";
      }
    }

    public IBlogAPI Engine
    {
      get 
      { 
        return _engine; 
      }
      set 
      { 
        _engine = value; 
      }
    }

    public Post Post
    {
      get 
      { 
        return _post; 
      }
      set 
      {
        // Setting Post fills the controls right away, so Engine must be set first for the category
        // picker to receive it. A post that is not new is marked as edited as soon as it opens.
        _post = value;
        if (_post.EditStatus != Post.EditStatusCodes.None) {
          _post.EditStatus = Post.EditStatusCodes.Draft;
        }
        LoadValues(); 
      }
    }

    /// <summary>
    /// Only builds the controls. Post has to be assigned afterwards, because its setter writes into
    /// these controls.
    /// </summary>
    public PostEditor()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The base handler runs first, then the container is refitted to the new client size.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      DoSize();
    }

    /// <summary>
    /// Raised when the soft keyboard opens or closes, so the editors are resized to the space left.
    /// </summary>
    private void ctlInputPanel_EnabledChanged(object sender, EventArgs e)
    {
      DoSize();
    }

    /// <summary>
    /// Places the container at the origin, replacing the designer's (4,4) offset, and stretches it
    /// across the full client width.
    /// </summary>
    private void DoSize() {
      try {
        ctlContainer.Top = 0;
        ctlContainer.Left = 0;
        ctlContainer.Width = ClientSize.Width;
        if (ctlInputPanel.Enabled)
        {
          // Shrinks the container by the height of the soft input panel while it is shown, so it
          // does not cover the editors.
          ctlContainer.Height = ClientSize.Height - ctlInputPanel.Bounds.Height;
        }
        else
        {
          ctlContainer.Height = ClientSize.Height;
        }
      } catch(ObjectDisposedException) {}
    }

    private void LoadValues() 
    {
      // A null or empty MediaFiles leaves each editor's Media as it was. Otherwise all three
      // editors get the same list instance.
      if (!String.IsNullOrEmpty(_post.MediaFiles))
      {
        List<string> files = new List<string>();
        // Split keeps any spaces around entries, so "a.jpg, b.jpg" gives " b.jpg" as the second
        // entry.
        files.InsertRange(0, _post.MediaFiles.Split(','));

        txtMain.Media = files;
        txtExtended.Media = files;
        txtExcerpt.Media = files;
      }

      txtTitle.Text = _post.Title;
      txtSlug.Text = _post.Slug;
      // DateCreated is kept in UTC and shown in local time. SaveValues converts it back.
      DateTime pd = TimeZone.CurrentTimeZone.ToLocalTime(_post.DateCreated);
      ctlPostDate.Value = pd;
      ctlPostTime.Value = pd;
      chkComments.Checked = _post.AllowComments;
      chkPings.Checked = _post.AllowPing;
      txtExcerpt.Text = _post.Excerpt;
      txtExtended.Text = _post.TextMore;
      txtMain.Text = _post.Description;

      // Engine is handed over before Post, in that order.
      ctlCatPicker.Engine = _engine;
      ctlCatPicker.Post = _post;
    }

    private void ShowError(string message)
    {
      MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
    }

    /// <summary>
    /// Stops at the first failing check and shows one message: title first, then main body. The
    /// extended text and excerpt may be empty.
    /// </summary>
    private bool Validate()
    {
      // A title of only spaces counts as empty.
      if (txtTitle.Text.Trim() == String.Empty)
      {
        ShowError("Name is a required field.");
        return false;
      }

      if (txtMain.Text.Trim() == String.Empty)
      {
        ShowError("Post main body is required.");
        return false;
      }

      return true;
    }

    /// <summary>
    /// Copies the control values onto _post. MediaFiles is not set here, because the upload handler
    /// updates it directly.
    /// </summary>
    private void SaveValues()
    {
      DateTime d = ctlPostDate.Value;
      DateTime t = ctlPostTime.Value;
      // The date comes from one picker and the time from the other. Any date part in the time
      // picker is ignored.
      DateTime combined = new DateTime(d.Year, d.Month, d.Day, t.Hour, t.Minute, t.Second);

      _post.Title = txtTitle.Text;
      // Example: a date of 3 May and a time of 14:30:05 give 3 May 14:30:05 local time, which is
      // stored converted to UTC. Milliseconds are dropped.
      _post.DateCreated = TimeZone.CurrentTimeZone.ToUniversalTime(combined);
      _post.AllowComments = chkComments.Checked;
      _post.AllowPing = chkPings.Checked;
      _post.Excerpt = txtExcerpt.Text;
      _post.TextMore = txtExtended.Text;
      _post.Description = txtMain.Text;
      _post.AllowPing = chkPings.Checked;
      _post.AllowComments = chkComments.Checked;
      _post.Categories = ctlCatPicker.Value;
      _post.Slug = txtSlug.Text;
    }

    /// <summary>
    /// Runs on every close attempt. The order is validate, copy values, back up, write. A failed
    /// check cancels the close after its message.
    /// </summary>
    private void PostEditor_Closing(object sender, CancelEventArgs e)
    {
      // Set by Cancel, so that closing skips validation and saving.
      if (_ignoreSave) {
        return;
      }

      if (Validate())
      {
        try
        {
          SaveValues();
          // The backup is made only once, from the file as it was before the first save, so later
          // saves never overwrite the .orig copy.
          if (System.IO.File.Exists(_path) && !System.IO.File.Exists(_origPath))
          {
            // Copy does not overwrite here. The Exists check on _origPath keeps it from failing on
            // an existing backup.
            System.IO.File.Copy(_path, _origPath);
          }
          _engine.SavePostToFile(_post, _path);
          // Save and close are reached only after validation and a successful write. Any failure
          // cancels the close, so no edits are lost. The flag keeps Close from validating and
          // saving a second time.
          _ignoreSave = true;
          Close();
        }
        catch (Exception ex)
        {
          // The form stays open. _post already holds the edited values even though the file was
          // not written.
          ShowError("Could not save post:\n" + Utilities.FormatMessage(ex));
          e.Cancel = true;
        }
      }
      else 
      {
        e.Cancel = true;
      }
    }

    private void ctlMediaUpload_Upload(object sender, EventArgs e)
    {
      String prefix = string.Empty;
      String suffix = string.Empty;

      bool isDuplicate = false;
      // Both branches below set this before it is used, so -1 is never put into a placeholder.
      int mediaIndex = -1;
      
      List<string> files = new List<string>();

      if (!String.IsNullOrEmpty(_post.MediaFiles))
      {
        // Upload event: the list is rebuilt from the comma-joined MediaFiles string on each
        // upload, so Media indexes match positions in that string. Example: "a.jpg,b.jpg" plus
        // c.jpg gives index 2.
        files.InsertRange(0, _post.MediaFiles.Split(','));

        foreach (string f in files)
        {
          // Paths compare case-insensitively and ignoring outer spaces. If the same path occurs
          // more than once, the last match wins, and IndexOf returns the first entry equal to that
          // text.
          if (f.ToLower().Trim() == ctlMediaUpload.UploadedPath.ToLower().Trim())
          {
            isDuplicate = true;
            mediaIndex = files.IndexOf(f);
          }
        }

        if (!isDuplicate)
        {
          // The separator is added only when the string already holds entries, so an empty list
          // never starts with a comma.
          _post.MediaFiles += ",";
        }
      }

      if (!isDuplicate)
      {
        // The path is stored exactly as UploadedPath gives it, without trimming or lowercasing.
        files.Add(ctlMediaUpload.UploadedPath);
        _post.MediaFiles += ctlMediaUpload.UploadedPath;
        mediaIndex = files.Count - 1;
      }

      txtMain.Media = files;
      txtExtended.Media = files;
      txtExcerpt.Media = files;

      // With Nothing, the upload is still recorded in MediaFiles and in the editors' lists. Only
      // the text insertion is skipped.
      switch (ctlMediaUpload.UploadAction)
      {
        case TravellingBlogger.Controls.MediaUpload.MediaAction.Nothing:
          return;
        case TravellingBlogger.Controls.MediaUpload.MediaAction.InsertFull:
          // {img:N} is a placeholder that refers to entry N of the shared Media list, not a
          // literal path, so the order of MediaFiles must stay stable.
          prefix = "<img src='{img:" + mediaIndex.ToString() + "}' alt=''/>";
          break;
        case TravellingBlogger.Controls.MediaUpload.MediaAction.InsertLink:
          // Wraps the current selection in a link to the media entry. InsertFull leaves suffix
          // empty, so only the image tag is inserted.
          prefix = "<a href='{img:" + mediaIndex.ToString() + "}'>";
          suffix = "</a>"; 
          break;
      }
      // The case numbers follow the order the pages are added to ctlCopyTabs: main, extended,
      // excerpt.
      switch (ctlCopyTabs.SelectedIndex)
      {
        case 0:
          txtMain.InsertAroundSelection(prefix, suffix);
          break;
        case 1:
          txtExtended.InsertAroundSelection(prefix, suffix);
          break;
        case 2:
          txtExcerpt.InsertAroundSelection(prefix, suffix);
          break;
      }
    }

    /// <summary>
    /// Only Yes closes without saving. No and Cancel both leave the form open with its edits.
    /// </summary>
    private void mnuCancel_Click(object sender, EventArgs e)
    {
      if (MessageBox.Show("Do you really want to cancel? Any changes will be lost.", "Cancel", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
        _ignoreSave = true;
        Close();
      }
    }

    /// <summary>
    /// Runs when the title loses focus. Example: "My First Trip" gives the slug "my-first-trip".
    /// Other punctuation is kept.
    /// </summary>
    private void txtTitle_Validating(object sender, CancelEventArgs e)
    {
      // The slug is filled from the title only while it is empty, so a slug the user typed is
      // kept. Only spaces are replaced.
      if (String.IsNullOrEmpty(txtSlug.Text)) {
        txtSlug.Text = txtTitle.Text.ToLower().Replace(" ", "-");
      }
    }

    /// <summary>
    /// Frees the designer's component container, then the form's controls through the base class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region * Designer Generated Code
    /// <summary>
    /// Designer layout. It sets the page order of ctlTabs (Meta, Copy, Categories, Media) and of
    /// ctlCopyTabs (main, extended, excerpt), which the upload handler's index switch depends on.
    /// It also wires the Closing, Upload, title Validating, input panel EnabledChanged and Cancel
    /// click handlers.
    /// </summary>
    private void InitializeComponent()
    {
      this.ctlContainer = new System.Windows.Forms.Panel();
      this.ctlTabs = new System.Windows.Forms.TabControl();
      this.ctlTabMeta = new System.Windows.Forms.TabPage();
      this.ctlPostTime = new System.Windows.Forms.DateTimePicker();
      this.lblSlug = new System.Windows.Forms.Label();
      this.lblPostDate = new System.Windows.Forms.Label();
      this.lblTitle = new System.Windows.Forms.Label();
      this.chkPings = new System.Windows.Forms.CheckBox();
      this.chkComments = new System.Windows.Forms.CheckBox();
      this.txtSlug = new System.Windows.Forms.TextBox();
      this.ctlPostDate = new System.Windows.Forms.DateTimePicker();
      this.txtTitle = new System.Windows.Forms.TextBox();
      this.ctlTabCopy = new System.Windows.Forms.TabPage();
      this.ctlCopyTabs = new System.Windows.Forms.TabControl();
      this.ctlTabMain = new System.Windows.Forms.TabPage();
      this.txtMain = new TravellingBlogger.Controls.HtmlEditor();
      this.ctlTabExtended = new System.Windows.Forms.TabPage();
      this.txtExtended = new TravellingBlogger.Controls.HtmlEditor();
      this.ctlTabExcerpt = new System.Windows.Forms.TabPage();
      this.txtExcerpt = new TravellingBlogger.Controls.HtmlEditor();
      this.ctlTabCategories = new System.Windows.Forms.TabPage();
      this.ctlCatPicker = new TravellingBlogger.Controls.CategoryPicker();
      this.ctlTabMedia = new System.Windows.Forms.TabPage();
      this.ctlMediaUpload = new TravellingBlogger.Controls.MediaUpload();
      this.ctlInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
      this.ctlMainMenu = new System.Windows.Forms.MainMenu();
      this.mnuCancel = new System.Windows.Forms.MenuItem();
      this.ctlContainer.SuspendLayout();
      this.ctlTabs.SuspendLayout();
      this.ctlTabMeta.SuspendLayout();
      this.ctlTabCopy.SuspendLayout();
      this.ctlCopyTabs.SuspendLayout();
      this.ctlTabMain.SuspendLayout();
      this.ctlTabExtended.SuspendLayout();
      this.ctlTabExcerpt.SuspendLayout();
      this.ctlTabCategories.SuspendLayout();
      this.ctlTabMedia.SuspendLayout();
      this.SuspendLayout();
      // 
      // ctlContainer
      // 
      this.ctlContainer.AutoScroll = true;
      this.ctlContainer.Controls.Add(this.ctlTabs);
      this.ctlContainer.Location = new System.Drawing.Point(4, 4);
      this.ctlContainer.Name = "ctlContainer";
      this.ctlContainer.Size = new System.Drawing.Size(233, 261);
      // 
      // ctlTabs
      // 
      this.ctlTabs.Controls.Add(this.ctlTabMeta);
      this.ctlTabs.Controls.Add(this.ctlTabCopy);
      this.ctlTabs.Controls.Add(this.ctlTabCategories);
      this.ctlTabs.Controls.Add(this.ctlTabMedia);
      this.ctlTabs.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ctlTabs.Location = new System.Drawing.Point(0, 0);
      this.ctlTabs.Name = "ctlTabs";
      this.ctlTabs.SelectedIndex = 0;
      this.ctlTabs.Size = new System.Drawing.Size(233, 261);
      this.ctlTabs.TabIndex = 1;
      // 
      // ctlTabMeta
      // 
      this.ctlTabMeta.Controls.Add(this.ctlPostTime);
      this.ctlTabMeta.Controls.Add(this.chkPings);
      this.ctlTabMeta.Controls.Add(this.chkComments);
      this.ctlTabMeta.Controls.Add(this.txtSlug);
      this.ctlTabMeta.Controls.Add(this.ctlPostDate);
      this.ctlTabMeta.Controls.Add(this.txtTitle);
      this.ctlTabMeta.Controls.Add(this.lblTitle);
      this.ctlTabMeta.Controls.Add(this.lblPostDate);
      this.ctlTabMeta.Controls.Add(this.lblSlug);
      this.ctlTabMeta.Location = new System.Drawing.Point(0, 0);
      this.ctlTabMeta.Name = "ctlTabMeta";
      this.ctlTabMeta.Size = new System.Drawing.Size(233, 238);
      this.ctlTabMeta.Text = "Meta";
      // 
      // ctlPostTime
      // 
      this.ctlPostTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
      this.ctlPostTime.Location = new System.Drawing.Point(129, 35);
      this.ctlPostTime.Name = "ctlPostTime";
      this.ctlPostTime.ShowUpDown = true;
      this.ctlPostTime.Size = new System.Drawing.Size(104, 22);
      this.ctlPostTime.TabIndex = 2;
      // 
      // lblSlug
      // 
      this.lblSlug.Location = new System.Drawing.Point(8, 65);
      this.lblSlug.Name = "lblSlug";
      this.lblSlug.Size = new System.Drawing.Size(30, 20);
      this.lblSlug.Text = "Slug";
      // 
      // lblPostDate
      // 
      this.lblPostDate.Location = new System.Drawing.Point(8, 37);
      this.lblPostDate.Name = "lblPostDate";
      this.lblPostDate.Size = new System.Drawing.Size(30, 20);
      this.lblPostDate.Text = "Date";
      // 
      // lblTitle
      // 
      this.lblTitle.Location = new System.Drawing.Point(8, 7);
      this.lblTitle.Name = "lblTitle";
      this.lblTitle.Size = new System.Drawing.Size(30, 20);
      this.lblTitle.Text = "Title";
      // 
      // chkPings
      // 
      this.chkPings.Location = new System.Drawing.Point(169, 91);
      this.chkPings.Name = "chkPings";
      this.chkPings.Size = new System.Drawing.Size(61, 20);
      this.chkPings.TabIndex = 5;
      this.chkPings.Text = "Pings";
      // 
      // chkComments
      // 
      this.chkComments.Location = new System.Drawing.Point(7, 91);
      this.chkComments.Name = "chkComments";
      this.chkComments.Size = new System.Drawing.Size(100, 20);
      this.chkComments.TabIndex = 4;
      this.chkComments.Text = "Comments";
      // 
      // txtSlug
      // 
      this.txtSlug.Location = new System.Drawing.Point(37, 65);
      this.txtSlug.Name = "txtSlug";
      this.txtSlug.Size = new System.Drawing.Size(196, 21);
      this.txtSlug.TabIndex = 3;
      // 
      // ctlPostDate
      // 
      this.ctlPostDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
      this.ctlPostDate.Location = new System.Drawing.Point(37, 35);
      this.ctlPostDate.Name = "ctlPostDate";
      this.ctlPostDate.Size = new System.Drawing.Size(86, 22);
      this.ctlPostDate.TabIndex = 1;
      // 
      // txtTitle
      // 
      this.txtTitle.Location = new System.Drawing.Point(37, 7);
      this.txtTitle.Name = "txtTitle";
      this.txtTitle.Size = new System.Drawing.Size(196, 21);
      this.txtTitle.TabIndex = 0;
      this.txtTitle.Validating += new System.ComponentModel.CancelEventHandler(this.txtTitle_Validating);
      // 
      // ctlTabCopy
      // 
      this.ctlTabCopy.Controls.Add(this.ctlCopyTabs);
      this.ctlTabCopy.Location = new System.Drawing.Point(0, 0);
      this.ctlTabCopy.Name = "ctlTabCopy";
      this.ctlTabCopy.Size = new System.Drawing.Size(225, 235);
      this.ctlTabCopy.Text = "Copy";
      // 
      // ctlCopyTabs
      // 
      this.ctlCopyTabs.Controls.Add(this.ctlTabMain);
      this.ctlCopyTabs.Controls.Add(this.ctlTabExtended);
      this.ctlCopyTabs.Controls.Add(this.ctlTabExcerpt);
      this.ctlCopyTabs.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ctlCopyTabs.Location = new System.Drawing.Point(0, 0);
      this.ctlCopyTabs.Name = "ctlCopyTabs";
      this.ctlCopyTabs.SelectedIndex = 0;
      this.ctlCopyTabs.Size = new System.Drawing.Size(225, 235);
      this.ctlCopyTabs.TabIndex = 0;
      // 
      // ctlTabMain
      // 
      this.ctlTabMain.Controls.Add(this.txtMain);
      this.ctlTabMain.Location = new System.Drawing.Point(0, 0);
      this.ctlTabMain.Name = "ctlTabMain";
      this.ctlTabMain.Size = new System.Drawing.Size(225, 212);
      this.ctlTabMain.Text = "Main text";
      // 
      // txtMain
      // 
      this.txtMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.txtMain.Location = new System.Drawing.Point(0, 0);
      this.txtMain.Name = "txtMain";
      this.txtMain.Size = new System.Drawing.Size(225, 212);
      this.txtMain.TabIndex = 0;
      // 
      // ctlTabExtended
      // 
      this.ctlTabExtended.Controls.Add(this.txtExtended);
      this.ctlTabExtended.Location = new System.Drawing.Point(0, 0);
      this.ctlTabExtended.Name = "ctlTabExtended";
      this.ctlTabExtended.Size = new System.Drawing.Size(217, 209);
      this.ctlTabExtended.Text = "Extended text";
      // 
      // txtExtended
      // 
      this.txtExtended.Dock = System.Windows.Forms.DockStyle.Fill;
      this.txtExtended.Location = new System.Drawing.Point(0, 0);
      this.txtExtended.Name = "txtExtended";
      this.txtExtended.Size = new System.Drawing.Size(217, 209);
      this.txtExtended.TabIndex = 0;
      // 
      // ctlTabExcerpt
      // 
      this.ctlTabExcerpt.Controls.Add(this.txtExcerpt);
      this.ctlTabExcerpt.Location = new System.Drawing.Point(0, 0);
      this.ctlTabExcerpt.Name = "ctlTabExcerpt";
      this.ctlTabExcerpt.Size = new System.Drawing.Size(217, 209);
      this.ctlTabExcerpt.Text = "Excerpt";
      // 
      // txtExcerpt
      // 
      this.txtExcerpt.Dock = System.Windows.Forms.DockStyle.Fill;
      this.txtExcerpt.Location = new System.Drawing.Point(0, 0);
      this.txtExcerpt.Name = "txtExcerpt";
      this.txtExcerpt.Size = new System.Drawing.Size(217, 209);
      this.txtExcerpt.TabIndex = 0;
      // 
      // ctlTabCategories
      // 
      this.ctlTabCategories.Controls.Add(this.ctlCatPicker);
      this.ctlTabCategories.Location = new System.Drawing.Point(0, 0);
      this.ctlTabCategories.Name = "ctlTabCategories";
      this.ctlTabCategories.Size = new System.Drawing.Size(225, 235);
      this.ctlTabCategories.Text = "Categories";
      // 
      // ctlCatPicker
      // 
      this.ctlCatPicker.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ctlCatPicker.Location = new System.Drawing.Point(0, 0);
      this.ctlCatPicker.Name = "ctlCatPicker";
      this.ctlCatPicker.Size = new System.Drawing.Size(225, 235);
      this.ctlCatPicker.TabIndex = 0;
      // 
      // ctlTabMedia
      // 
      this.ctlTabMedia.Controls.Add(this.ctlMediaUpload);
      this.ctlTabMedia.Location = new System.Drawing.Point(0, 0);
      this.ctlTabMedia.Name = "ctlTabMedia";
      this.ctlTabMedia.Size = new System.Drawing.Size(225, 235);
      this.ctlTabMedia.Text = "Media";
      // 
      // ctlMediaUpload
      // 
      this.ctlMediaUpload.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ctlMediaUpload.Location = new System.Drawing.Point(0, 0);
      this.ctlMediaUpload.Name = "ctlMediaUpload";
      this.ctlMediaUpload.Size = new System.Drawing.Size(225, 235);
      this.ctlMediaUpload.TabIndex = 0;
      this.ctlMediaUpload.Upload += new System.EventHandler(this.ctlMediaUpload_Upload);
      // 
      // ctlInputPanel
      // 
      this.ctlInputPanel.EnabledChanged += new System.EventHandler(this.ctlInputPanel_EnabledChanged);
      // 
      // ctlMainMenu
      // 
      this.ctlMainMenu.MenuItems.Add(this.mnuCancel);
      // 
      // mnuCancel
      // 
      this.mnuCancel.Text = "Cancel";
      this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
      // 
      // PostEditor
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(240, 268);
      this.Controls.Add(this.ctlContainer);
      this.Menu = this.ctlMainMenu;
      this.MinimizeBox = false;
      this.Name = "PostEditor";
      this.Text = "TBlogger";
      this.Closing += new System.ComponentModel.CancelEventHandler(this.PostEditor_Closing);
      this.ctlContainer.ResumeLayout(false);
      this.ctlTabs.ResumeLayout(false);
      this.ctlTabMeta.ResumeLayout(false);
      this.ctlTabCopy.ResumeLayout(false);
      this.ctlCopyTabs.ResumeLayout(false);
      this.ctlTabMain.ResumeLayout(false);
      this.ctlTabExtended.ResumeLayout(false);
      this.ctlTabExcerpt.ResumeLayout(false);
      this.ctlTabCategories.ResumeLayout(false);
      this.ctlTabMedia.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion
  }
}
