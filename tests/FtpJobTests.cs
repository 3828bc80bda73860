/*
 * Works the FTP screens against the local server: site settings are saved through FTPEditor and
 * listed by FTPManager, and FTPClient's display is driven through its private handlers and menu
 * items, found by name with Hosts. In one pass the client makes a folder, enters it, uploads,
 * downloads, renames, deletes and climbs back. Prompts are answered through Dialogs scopes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TravellingBlogger.API;
using TravellingBlogger.Controls;
using Xunit;

namespace TravellingBlogger.Tests
{
    /// <summary>
    /// The FTP jobs, run through the FTP manager, client and display against the local server.
    /// </summary>
    public class FtpJobTests
    {
        [Fact]
        public void FtpSiteSettingsAreSavedAndListed()
        {
            FTPConfiguration config = Hosts.Ftp();
            FTPEditor editor = new FTPEditor();
            editor.Config = config;
            editor.Show();
            // Closing the editor stores the settings, which the manager lists with the host in
            // column 1.
            editor.Close();
            FTPManager manager = new FTPManager();
            Hosts.Call(manager, "mnuEditConfig_Click", null, EventArgs.Empty);
            ListView sites = Hosts.Field<ListView>(manager, "ctlFTPList");
            Assert.Contains(sites.Items.Cast<ListViewItem>(), i => i.Text == config.Name && i.SubItems[1].Text == "127.0.0.1");

            manager.Show();
            manager.Close();
            // Closing the manager only hides it.
            Assert.False(manager.IsDisposed);
            config.Delete();
        }

        [Fact]
        public void ClientListsUploadsDownloadsRenamesDeletesAndMakesFolders()
        {
            // A random folder name keeps runs apart on the server and in the local Personal
            // folder.
            string folder = "ftp" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string local = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + folder;
            Directory.CreateDirectory(local);
            File.WriteAllText(local + "\\a.txt", "first file");
            File.WriteAllText(local + "\\b.txt", "second file");

            FTPClient client = new FTPClient();
            client.Show();
            client.Config = Hosts.Ftp();
            FTPDisplay display = Hosts.Field<FTPDisplay>(client, "ctlFTPDisplay");
            ListView remote = Hosts.Field<ListView>(display, "ctlFileList");
            Func<string> names = () => string.Join(",", remote.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n));
            Func<string, ListViewItem> item = name => remote.Items.Cast<ListViewItem>().First(i => i.Text == name);
            // With no file focused, the popup leaves Download disabled.
            Hosts.Call(display, "ctlFileMenu_Popup", null, EventArgs.Empty);
            Assert.False(Hosts.Field<MenuItem>(display, "mnuDownload").Enabled);

            // The answer starting with = is taken as text typed into the prompt, here the new
            // folder's name.
            using (new Dialogs("=" + folder, "OK"))
            {
                display.MakeDirectory();
            }
            remote.FocusedItem = item(folder);
            Hosts.Call(display, "ctlFileList_ItemActivate", null, EventArgs.Empty);
            // Activating the folder row moves into it, where only the parent entry .. is listed.
            Assert.Equal("..", names());

            // Points the local file list at the new folder by name, so UploadAll sends a.txt and
            // b.txt.
            Hosts.Field<Microsoft.WindowsCE.Forms.DocumentList>(display, "ctlLocalFiles").SelectedDirectory = folder;
            display.UploadAll();
            display.RefreshFileList();
            Assert.Equal("..,a.txt,b.txt", names());
            // Column 1 is the size in bytes: "first file" is 10 characters.
            Assert.Equal("10", item("a.txt").SubItems[1].Text);

            File.Delete(local + "\\a.txt");
            remote.FocusedItem = item("a.txt");
            // With no local copy the download asks nothing; once a.txt exists again it asks to
            // Overwrite, and Yes restores the server's content.
            Hosts.Call(display, "mnuDownload_Click", null, EventArgs.Empty);
            Assert.Equal("first file", File.ReadAllText(local + "\\a.txt"));
            File.WriteAllText(local + "\\a.txt", "changed");
            using (Dialogs dialogs = new Dialogs("Yes"))
            {
                Hosts.Call(display, "mnuDownload_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "Overwrite" }, dialogs.Captions);
            }
            Assert.Equal("first file", File.ReadAllText(local + "\\a.txt"));

            remote.FocusedItem = item("b.txt");
            // The new name c.txt comes from the prompt.
            using (new Dialogs("=c.txt", "OK"))
            {
                Hosts.Call(display, "mnuRename_Click", null, EventArgs.Empty);
            }
            remote.FocusedItem = item("a.txt");
            using (new Dialogs("Yes"))
            {
                Hosts.Call(display, "mnuDelete_Click", null, EventArgs.Empty);
            }
            display.RefreshFileList();
            Assert.Equal("..,c.txt", names());

            remote.FocusedItem = item("..");
            Hosts.Call(display, "ctlFileList_ItemActivate", null, EventArgs.Empty);
            Assert.Contains(folder, names().Split(','));
            // The message log keeps the STOR command sent for b.txt during the upload.
            Assert.Contains("STOR b.txt", Hosts.Field<TextBox>(display, "txtMessages").Text);
            client.Close();
            // Closing the client only hides it.
            Assert.False(client.IsDisposed);
        }
    }
}
