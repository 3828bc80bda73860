/*
 * Holds one FTP connection's settings and stores them as an XML string under a value in the
 * current user's registry key, named by the config's Id GUID. LoadAll turns every value under the
 * key into a configuration. A value that fails to load is reported in a warning message box and
 * skipped. SaveToRegistry writes Serialize's output, so saving again with the same Id overwrites
 * the value. Delete removes the value. IsNew is true only from construction until the first
 * Serialize, Deserialize or save.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;


namespace TravellingBlogger.API
{
	public class FTPConfiguration
	{
		/// <summary>
		/// The path is relative to HKEY_CURRENT_USER.
		/// </summary>
		private const string REGISTRY_PATH = @"SOFTWARE\TravellingBlog\FTP";

		private Guid _id;
		public Guid Id
		{
			get { return _id; }
			set { _id = value; }
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		private string _userName;
		public string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		private string _password;
		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		private string _remoteHost;
		public string RemoteHost
		{
			get { return _remoteHost; }
			set { _remoteHost = value; }
		}

		private string _startDirectory;
		public string StartDirectory
		{
			get { return _startDirectory; }
			set { _startDirectory = value; }
		}

		private int _timeout = 60;
		public int Timeout
		{
			get { return _timeout; }
			set { _timeout = value; }
		}

		private bool _savePassword;
		public bool SavePassword
		{
			get { return _savePassword; }
			set { _savePassword = value; }
		}

		private bool _isNew;
		public bool IsNew
		{
			get { return _isNew; }
		}

		private bool _passive;
		public bool Passive
		{
			get { return _passive; }
			set { _passive = value; }
		}

		/// <summary>
		/// Defaults to 21, the standard FTP control port.
		/// </summary>
		private int _port = 21;
		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}


		/// <summary>
		/// Every instance starts with a fresh GUID. Deserialize replaces it with the stored one.
		/// </summary>
		public FTPConfiguration()
		{
            _id = Guid.NewGuid();
            _isNew = true;
		}

		/// <summary>
		/// If the key does not exist, the result is an empty list. Values come back in the order
		/// the registry lists them.
		/// </summary>
		public static List<FTPConfiguration> LoadAll()
		{
			RegistryKey r;
			List<FTPConfiguration> configs = new List<FTPConfiguration>();

			r = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true);
			if (r != null)
			{
				string[] names;
				string value;
				FTPConfiguration config;

				names = r.GetValueNames();
				foreach (string name in names)
				{
					try
					{
						// A value that is not a string throws at the cast. Like any Deserialize
						// failure, it lands in the catch below and only that entry is skipped.
						value = (string)r.GetValue(name);
						config = new FTPConfiguration();
						config.Deserialize(value);
						configs.Add(config);
					}
					catch (Exception ex)
					{
						System.Windows.Forms.MessageBox.Show("Could not load a configuration from the registry: " + Utilities.FormatMessage(ex), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning, System.Windows.Forms.MessageBoxDefaultButton.Button1);
					}
				}
				r.Close();
			}

			return configs;
		}

		/// <summary>
		/// Does nothing when the key is missing. RegistryKey.DeleteValue throws when the key exists
		/// but this Id's value does not.
		/// </summary>
		public void Delete()
		{
			using (RegistryKey r = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true))
			{
				if (r != null)
					r.DeleteValue(_id.ToString());
			}
		}

		private void AddAttribute(XmlDocument doc, XmlNode node, string name, string value)
		{
			XmlAttribute attr = doc.CreateAttribute(name);
			attr.Value = value;
			node.Attributes.Append(attr); 
		}

		/// <summary>
		/// The password is written only when SavePassword is set, encrypted for the current user.
		/// Otherwise an empty password is stored.
		/// </summary>
		public string Serialize()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<ftp></ftp>");

			AddAttribute(doc, doc.DocumentElement, "id", Id.ToString());
			AddAttribute(doc, doc.DocumentElement, "name", _name);
			AddAttribute(doc, doc.DocumentElement, "username", _userName);
			AddAttribute(doc, doc.DocumentElement, "password", (_savePassword) ?  Utilities.ProtectPassword(_password) : string.Empty);
			AddAttribute(doc, doc.DocumentElement, "remotehost", _remoteHost);
			AddAttribute(doc, doc.DocumentElement, "startdirectory", _startDirectory);
			AddAttribute(doc, doc.DocumentElement, "timeout", _timeout.ToString());
			AddAttribute(doc, doc.DocumentElement, "savepassword", _savePassword.ToString().ToLower());
			AddAttribute(doc, doc.DocumentElement, "passive", _passive.ToString().ToLower());
			AddAttribute(doc, doc.DocumentElement, "port", _port.ToString());

			// Calling Serialize on its own also clears IsNew, even though nothing is written
			// anywhere.
			_isNew = false;

			return doc.OuterXml;
		}

		/// <summary>
		/// Every attribute must be present, or reading .Value throws. Timeout and port go through
		/// int.Parse, which throws on non-numeric text. The flags are true only for the exact text
		/// "true".
		/// </summary>
		public void Deserialize(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);

			_id = new Guid(doc.DocumentElement.Attributes["id"].Value);
			_name = doc.DocumentElement.Attributes["name"].Value;
			_userName = doc.DocumentElement.Attributes["username"].Value;
			_password = Utilities.UnprotectPassword(doc.DocumentElement.Attributes["password"].Value);
			_remoteHost = doc.DocumentElement.Attributes["remotehost"].Value;
			_startDirectory = doc.DocumentElement.Attributes["startdirectory"].Value;
			_timeout = int.Parse(doc.DocumentElement.Attributes["timeout"].Value);
			_savePassword = doc.DocumentElement.Attributes["savepassword"].Value == "true";
			_passive = doc.DocumentElement.Attributes["passive"].Value == "true";
			_port = int.Parse(doc.DocumentElement.Attributes["port"].Value);
			_isNew = false;
		}

		public void SaveToRegistry()
		{
			// The key is opened writable and created when missing. The using block disposes
			// whichever key was obtained.
			RegistryKey r = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true);
			if (r == null)
				r = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(REGISTRY_PATH);

			using (r)
			{
				r.SetValue(_id.ToString(), Serialize());
			}
			_isNew = false;
		}
	}
}
