using System;
using System.Windows.Forms;

namespace Viewer
{
	static class Program
	{
		/// <summary>
		/// The optional argument names a device or an image file to open at start.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
		}
	}
}
