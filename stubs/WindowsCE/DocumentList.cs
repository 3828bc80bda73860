// Stand-in for Microsoft.WindowsCE.Forms.DocumentList, the Windows Mobile file picker (a device
// library, not served by any registry). It lists the sub-folders and files of SelectedDirectory,
// which is a folder under the Personal folder ("" for Personal itself) or a full path. Opening a
// folder, or ".." above it, makes it the SelectedDirectory and raises SelectedDirectoryChanged;
// opening a file raises DocumentActivated with its full path. The folder is listed when
// SelectedDirectory is set, and again whenever the control becomes visible or is enabled, so it
// shows the folder's current files as the device's list does.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public delegate void DocumentListEventHandler(object sender, DocumentListEventArgs e);

    public class DocumentListEventArgs : EventArgs
    {
        private readonly string _path;

        public DocumentListEventArgs(string path)
        {
            _path = path;
        }

        public string Path
        {
            get { return _path; }
        }
    }

    public class DocumentList : Control
    {
        private static readonly string Personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private readonly ListView _list = new ListView();
        private string _selectedDirectory = string.Empty;

        public event DocumentListEventHandler DocumentActivated;
        public event EventHandler SelectedDirectoryChanged;

        public DocumentList()
        {
            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.HeaderStyle = ColumnHeaderStyle.None;
            _list.Columns.Add("Name", 400);
            _list.Activation = ItemActivation.OneClick;
            _list.ItemActivate += new EventHandler(List_ItemActivate);
            Controls.Add(_list);
        }

        public string SelectedDirectory
        {
            get { return _selectedDirectory; }
            set
            {
                _selectedDirectory = value;
                Fill();
            }
        }

        private string FullPath(string directory)
        {
            return Path.IsPathRooted(directory) ? directory : Path.Combine(Personal, directory);
        }

        /// <summary>
        /// A folder under Personal is named relative to it, as the program joins the two.
        /// </summary>
        private string Selectable(string fullPath)
        {
            string root = Path.GetFullPath(Personal).TrimEnd(Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(fullPath).TrimEnd(Path.DirectorySeparatorChar);
            if (full == root)
            {
                return string.Empty;
            }
            return full.StartsWith(root + Path.DirectorySeparatorChar) ? full.Substring(root.Length + 1) : full;
        }

        private void Fill()
        {
            _list.Items.Clear();
            string folder = FullPath(_selectedDirectory);
            if (!Directory.Exists(folder))
            {
                return;
            }
            if (_selectedDirectory != string.Empty)
            {
                AddItem("..", Path.GetDirectoryName(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar)), true);
            }
            foreach (string directory in Directory.GetDirectories(folder))
            {
                AddItem("[" + Path.GetFileName(directory) + "]", directory, true);
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                AddItem(Path.GetFileName(file), file, false);
            }
        }

        private void AddItem(string text, string path, bool isFolder)
        {
            ListViewItem item = new ListViewItem(text);
            item.Tag = isFolder ? null : path;
            item.Name = path;
            _list.Items.Add(item);
        }

        /// <summary>
        /// Lists the folder again when the control is enabled, as after a transfer.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            if (Enabled)
            {
                Fill();
            }
        }

        /// <summary>
        /// Lists the folder again whenever the control is shown, as when the FTP client opens.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                Fill();
            }
        }

        private void List_ItemActivate(object sender, EventArgs e)
        {
            ListViewItem item = _list.FocusedItem;
            if (item == null)
            {
                return;
            }
            if (item.Tag == null)
            {
                SelectedDirectory = Selectable(item.Name);
                if (SelectedDirectoryChanged != null)
                {
                    SelectedDirectoryChanged(this, EventArgs.Empty);
                }
            }
            else if (DocumentActivated != null)
            {
                DocumentActivated(this, new DocumentListEventArgs((string)item.Tag));
            }
        }
    }
}
