/// <summary>
/// Carries a text message from an FTP operation to whatever displays it.
/// </summary>
public delegate void FtpInfoMessage(object sender, string message);
