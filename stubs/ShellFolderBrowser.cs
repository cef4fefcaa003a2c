// Stand-in for CP.Windows.Forms.ShellFolderBrowser, a Windows shell folder dialog: it shows the
// FolderBrowserDialog of Windows Forms instead.
using System;
using System.Windows.Forms;

namespace CP.Windows.Forms
{
	public enum BrowseFlags { BIF_BROWSEINCLUDEFILES = 0x4000 }

	public class ShellFolderBrowser
	{
		private BrowseFlags browseFlags;
		private string title = "";
		private string folderPath = "";

		public BrowseFlags BrowseFlags
		{
			get { return browseFlags; }
			set { browseFlags = value; }
		}

		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		/// <summary>
		/// The folder chosen, empty when the dialog was cancelled.
		/// </summary>
		public string FolderPath
		{
			get { return folderPath; }
		}

		public bool ShowDialog()
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.Description = title;
			folderPath = (dialog.ShowDialog() == DialogResult.OK) ? dialog.SelectedPath : "";
			dialog.Dispose();
			return folderPath.Length > 0;
		}
	}
}
