// Stand-in for the IPWorks FTP component (IPWorks is not served by any registry): the members the
// program calls, as a small FTP client over TcpClient with a control connection and one data
// connection per listing or transfer (PASV when Passive, else PORT). Calls block; OnTransfer is
// raised as data moves, so a handler may call Abort or Interrupt to stop the transfer.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using nsoftware.core;
using nsoftware.core.j2cs;

namespace nsoftware.IPWorks
{
    public enum FtpTransferModes
    {
        tmDefault = 0, tmBinary = 2
    }

    public class FtpErrorEventArgs : EventArgs
    {
        public string Description;
    }

    public class FtpDirListEventArgs : EventArgs
    {
        public string FileName;
        public bool IsDir;
        public long FileSize;
    }

    public class FtpStartTransferEventArgs : EventArgs
    {
    }

    public class FtpTransferEventArgs : EventArgs
    {
        public long BytesTransferred;
    }

    public class FtpEndTransferEventArgs : EventArgs
    {
    }

    public class FtpPITrailEventArgs : EventArgs
    {
        public string Message;
    }

    public class Ftp
    {
        public delegate void OnErrorHandler(object sender, FtpErrorEventArgs e);
        public delegate void OnDirListHandler(object sender, FtpDirListEventArgs e);
        public delegate void OnStartTransferHandler(object sender, FtpStartTransferEventArgs e);
        public delegate void OnTransferHandler(object sender, FtpTransferEventArgs e);
        public delegate void OnEndTransferHandler(object sender, FtpEndTransferEventArgs e);
        public delegate void OnPITrailHandler(object sender, FtpPITrailEventArgs e);

        public event OnErrorHandler OnError;
        public event OnDirListHandler OnDirList;
        public event OnStartTransferHandler OnStartTransfer;
        public event OnTransferHandler OnTransfer;
        public event OnEndTransferHandler OnEndTransfer;
        public event OnPITrailHandler OnPITrail;

        private string _remoteHost = string.Empty;
        private int _remotePort = 21;
        private string _user = string.Empty;
        private string _password = string.Empty;
        private bool _passive;
        private int _timeout = 60;
        private FtpTransferModes _transferMode = FtpTransferModes.tmDefault;
        private string _remoteFile = string.Empty;
        private string _localFile = string.Empty;
        private bool _overwrite;

        private TcpClient _control;
        private StreamReader _reader;
        private Stream _stream;
        private bool _busy;
        private bool _stop;

        /// <summary>
        /// The runtime licence is accepted as passed; this stand-in checks none.
        /// </summary>
        public Ftp(string runtimeLicense)
        {
        }

        public string RemoteHost { get { return _remoteHost; } set { _remoteHost = value; } }
        public int RemotePort { get { return _remotePort; } set { _remotePort = value; } }
        public string User { get { return _user; } set { _user = value; } }
        public string Password { get { return _password; } set { _password = value; } }
        public bool Passive { get { return _passive; } set { _passive = value; } }
        /// <summary>
        /// Seconds; 0 waits without limit.
        /// </summary>
        public int Timeout { get { return _timeout; } set { _timeout = value; } }
        public FtpTransferModes TransferMode { get { return _transferMode; } set { _transferMode = value; } }
        public string RemoteFile { get { return _remoteFile; } set { _remoteFile = value ?? string.Empty; } }
        public string LocalFile { get { return _localFile; } set { _localFile = value ?? string.Empty; } }
        public bool Overwrite { get { return _overwrite; } set { _overwrite = value; } }

        public bool Connected
        {
            get { return _control != null; }
        }

        public bool Idle
        {
            get { return !_busy; }
        }

        /// <summary>
        /// The server's working folder. Setting it changes folder, relative to the current one
        /// for a relative name such as "..".
        /// </summary>
        public string RemotePath
        {
            get
            {
                Match quoted = Regex.Match(Command("PWD"), "\"((?:[^\"]|\"\")*)\"");
                return quoted.Success ? quoted.Groups[1].Value.Replace("\"\"", "\"") : string.Empty;
            }
            set
            {
                Command("CWD " + value);
            }
        }

        public void Logon()
        {
            if (Connected)
            {
                return;
            }
            try
            {
                _control = new TcpClient();
                Connect(_control, _remoteHost, _remotePort);
                _stream = _control.GetStream();
                _reader = new StreamReader(_stream, new UTF8Encoding(false));
                Expect(ReadReply(), '2');
                string reply = Command("USER " + _user);
                if (reply.StartsWith("3"))
                {
                    Command("PASS " + _password);
                }
            }
            catch
            {
                Close();
                throw;
            }
        }

        public void Logoff()
        {
            if (!Connected)
            {
                return;
            }
            try
            {
                Command("QUIT");
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Raises OnDirList for each entry of the working folder, or of RemoteFile when it is
        /// set. Outside the root folder a ".." entry leads to the parent.
        /// </summary>
        public void ListDirectoryLong()
        {
            Logon();
            string path = _remoteFile == string.Empty ? RemotePath : null;
            bool parentListed = false;
            MemoryStream listing = new MemoryStream();
            Transfer(_remoteFile == string.Empty ? "LIST" : "LIST " + _remoteFile, null, listing, false);
            foreach (string line in Encoding.UTF8.GetString(listing.ToArray()).Split('\n'))
            {
                // Unix form: permissions, links, owner, group, size, month, day, time or year, name.
                Match entry = Regex.Match(line.TrimEnd('\r'),
                    @"^([dl-])\S*\s+\S+\s+\S+\s+\S+\s+(\d+)\s+\S+\s+\S+\s+\S+\s(.+)$");
                if (!entry.Success)
                {
                    continue;
                }
                string name = entry.Groups[3].Value;
                if (entry.Groups[1].Value == "l" && name.Contains(" -> "))
                {
                    name = name.Substring(0, name.IndexOf(" -> "));
                }
                parentListed |= name == "..";
                RaiseDirList(name, entry.Groups[1].Value == "d", long.Parse(entry.Groups[2].Value));
            }
            if (path != null && path != "/" && !parentListed)
            {
                RaiseDirList("..", true, 0);
            }
        }

        public void Upload()
        {
            Stream local;
            try
            {
                local = File.OpenRead(_localFile);
            }
            catch (Exception)
            {
                throw new FtpException(145);
            }
            using (local)
            {
                RequireRemoteFile();
                Transfer("STOR " + _remoteFile, local, null, true);
            }
        }

        public void Download()
        {
            RequireRemoteFile();
            if (File.Exists(_localFile) && !_overwrite)
            {
                throw new FtpException(144);
            }
            Stream local;
            try
            {
                local = File.Create(_localFile);
            }
            catch (Exception ex)
            {
                throw new IPWorksException("Can't open LocalFile for writing: " + ex.Message);
            }
            using (local)
            {
                try
                {
                    Transfer("RETR " + _remoteFile, null, local, true);
                }
                catch
                {
                    local.Close();
                    File.Delete(_localFile);
                    throw;
                }
            }
        }

        public void DeleteFile(string name)
        {
            Command("DELE " + name);
        }

        public void RemoveDirectory(string name)
        {
            Command("RMD " + name);
        }

        public void MakeDirectory(string name)
        {
            Command("MKD " + name);
        }

        /// <summary>
        /// Renames RemoteFile to the name given.
        /// </summary>
        public void RenameFile(string newName)
        {
            RequireRemoteFile();
            Command("RNFR " + _remoteFile);
            Command("RNTO " + newName);
        }

        /// <summary>
        /// Stops the transfer in progress; the call that started it fails with "Transfer aborted".
        /// </summary>
        public void Abort()
        {
            _stop = _busy;
        }

        public void Interrupt()
        {
            _stop = _busy;
        }

        private void RequireRemoteFile()
        {
            if (_remoteFile == string.Empty)
            {
                throw new FtpException(146);
            }
        }

        private void RaiseDirList(string name, bool isDir, long size)
        {
            if (OnDirList != null)
            {
                FtpDirListEventArgs e = new FtpDirListEventArgs();
                e.FileName = name;
                e.IsDir = isDir;
                e.FileSize = size;
                OnDirList(this, e);
            }
        }

        private void Trail(string message)
        {
            if (OnPITrail != null)
            {
                FtpPITrailEventArgs e = new FtpPITrailEventArgs();
                e.Message = message;
                OnPITrail(this, e);
            }
        }

        private void Connect(TcpClient client, string host, int port)
        {
            try
            {
                IAsyncResult pending = client.BeginConnect(host, port, null, null);
                if (_timeout > 0 && !pending.AsyncWaitHandle.WaitOne(_timeout * 1000))
                {
                    throw new SocketException((int)SocketError.TimedOut);
                }
                client.EndConnect(pending);
            }
            catch (SocketException ex)
            {
                client.Close();
                throw new FtpException(142, JString.FromString("Communication error: could not connect to " +
                    host + ":" + port + ": " + ex.Message));
            }
            client.ReceiveTimeout = _timeout * 1000;
            client.SendTimeout = _timeout * 1000;
        }

        private void Close()
        {
            if (_control != null)
            {
                _control.Close();
            }
            _control = null;
            _reader = null;
            _stream = null;
        }

        /// <summary>
        /// Sends one command, logging on first when there is no session, and returns the reply;
        /// a 4xx or 5xx reply throws with the server's text.
        /// </summary>
        private string Command(string command)
        {
            Logon();
            Send(command);
            return Expect(ReadReply(), '1', '2', '3');
        }

        private void Send(string command)
        {
            Trail(command.StartsWith("PASS ") ? "PASS ********" : command);
            byte[] line = Encoding.UTF8.GetBytes(command + "\r\n");
            try
            {
                _stream.Write(line, 0, line.Length);
            }
            catch (Exception ex)
            {
                Close();
                throw new FtpException(142, JString.FromString("Communication error: " + ex.Message));
            }
        }

        /// <summary>
        /// Reads a whole reply, following "123-" continuation lines to the closing "123 " line.
        /// </summary>
        private string ReadReply()
        {
            string first;
            try
            {
                first = _reader.ReadLine();
                Trail(first);
                bool more = first != null && first.Length > 3 && first[3] == '-';
                while (more)
                {
                    string line = _reader.ReadLine();
                    Trail(line);
                    more = line != null && !(line.Length > 3 && line[3] == ' ' && line.StartsWith(first.Substring(0, 3)));
                    if (line == null)
                    {
                        first = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Close();
                throw new FtpException(142, JString.FromString("Communication error: " + ex.Message));
            }
            if (first == null)
            {
                Close();
                throw new FtpException(142, JString.FromString("Communication error: the server closed the connection."));
            }
            if (first.Length < 3 || !char.IsDigit(first[0]))
            {
                throw new FtpException(141, JString.FromString("FTP protocol error: " + first));
            }
            return first;
        }

        private string Expect(string reply, params char[] classes)
        {
            if (reply[0] == '4' || reply[0] == '5')
            {
                throw new IPWorksException(reply);
            }
            if (Array.IndexOf(classes, reply[0]) < 0)
            {
                throw new FtpException(141, JString.FromString("FTP protocol error: " + reply));
            }
            return reply;
        }

        /// <summary>
        /// Runs one data-connection command: sends source to the server, or writes what the
        /// server sends to target. With events, OnStartTransfer, OnTransfer and OnEndTransfer are
        /// raised; a data connection that fails part way raises OnError instead of throwing.
        /// </summary>
        private void Transfer(string command, Stream source, Stream target, bool events)
        {
            if (_busy)
            {
                throw new FtpException(143);
            }
            Logon();
            _busy = true;
            _stop = false;
            TcpListener listener = null;
            TcpClient data = null;
            try
            {
                if (_transferMode == FtpTransferModes.tmBinary)
                {
                    Command("TYPE I");
                }
                if (_passive)
                {
                    Match address = Regex.Match(Command("PASV"), @"(\d+),(\d+),(\d+),(\d+),(\d+),(\d+)");
                    if (!address.Success)
                    {
                        throw new FtpException(141);
                    }
                    data = new TcpClient();
                    Connect(data, string.Join(".", new string[] { address.Groups[1].Value,
                        address.Groups[2].Value, address.Groups[3].Value, address.Groups[4].Value }),
                        int.Parse(address.Groups[5].Value) * 256 + int.Parse(address.Groups[6].Value));
                    Command(command);
                }
                else
                {
                    IPAddress local = ((IPEndPoint)_control.Client.LocalEndPoint).Address;
                    listener = new TcpListener(local, 0);
                    listener.Start();
                    int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    Command("PORT " + local.ToString().Replace('.', ',') + "," + (port / 256) + "," + (port % 256));
                    Command(command);
                    IAsyncResult pending = listener.BeginAcceptTcpClient(null, null);
                    if (_timeout > 0 && !pending.AsyncWaitHandle.WaitOne(_timeout * 1000))
                    {
                        throw new FtpException(142, JString.FromString("Timed out waiting for the data connection."));
                    }
                    data = listener.EndAcceptTcpClient(pending);
                    data.ReceiveTimeout = _timeout * 1000;
                }
                if (events && OnStartTransfer != null)
                {
                    OnStartTransfer(this, new FtpStartTransferEventArgs());
                }
                string failure = Move(data.GetStream(), source, target, events);
                data.Close();
                // Closing the data connection ends the transfer; the server then answers for it.
                string reply = ReadReply();
                if (_stop)
                {
                    throw new FtpException(148);
                }
                if (reply[0] != '2' && failure == null)
                {
                    failure = reply;
                }
                if (failure != null)
                {
                    if (!events)
                    {
                        throw new IPWorksException(failure);
                    }
                    if (OnError != null)
                    {
                        FtpErrorEventArgs e = new FtpErrorEventArgs();
                        e.Description = failure;
                        OnError(this, e);
                    }
                }
                if (events && OnEndTransfer != null)
                {
                    OnEndTransfer(this, new FtpEndTransferEventArgs());
                }
            }
            finally
            {
                if (data != null)
                {
                    data.Close();
                }
                if (listener != null)
                {
                    listener.Stop();
                }
                _busy = false;
                _stop = false;
            }
        }

        /// <summary>
        /// Copies between the data connection and the local stream until the end or a stop;
        /// returns the failure text when the connection fails part way.
        /// </summary>
        private string Move(NetworkStream network, Stream source, Stream target, bool events)
        {
            byte[] buffer = new byte[8192];
            long moved = 0;
            try
            {
                while (!_stop)
                {
                    int read = source != null ? source.Read(buffer, 0, buffer.Length) : network.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        break;
                    }
                    if (source != null)
                    {
                        network.Write(buffer, 0, read);
                    }
                    else
                    {
                        target.Write(buffer, 0, read);
                    }
                    moved += read;
                    if (events && OnTransfer != null)
                    {
                        FtpTransferEventArgs e = new FtpTransferEventArgs();
                        e.BytesTransferred = moved;
                        OnTransfer(this, e);
                    }
                }
            }
            catch (IOException ex)
            {
                return "Data connection failed: " + ex.Message;
            }
            return null;
        }
    }
}
