using System;
using System.Windows.Forms;

namespace TravellingBlogger
{
	/// <summary>
	/// Summary description for Program.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Entry point; the main form runs the message loop until it closes.
		/// </summary>
		[MTAThread()]
		static void Main()
		{
			Application.Run(new Desktop());
		}
	}
}
