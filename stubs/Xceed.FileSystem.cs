// Stand-in for the Xceed.FileSystem library, which is not to be had here: only the members
// frmMain calls, over System.IO. The licence key is only kept, never checked.
using System;
using System.IO;

namespace Xceed.FileSystem
{
	/// <summary>
	/// Holds the licence key the program sets.
	/// </summary>
	public class Licenser
	{
		private static string licenseKey;

		public static string LicenseKey
		{
			get { return licenseKey; }
			set { licenseKey = value; }
		}
	}

	/// <summary>
	/// A file on disk.
	/// </summary>
	public abstract class AbstractFile
	{
		protected FileInfo info;

		/// <summary>
		/// Setting the name renames the file in its folder; a full path moves it there.
		/// </summary>
		public string Name
		{
			get { return info.Name; }
			set { info.MoveTo(Path.Combine(info.DirectoryName, value)); }
		}

		public string FullName
		{
			get { return info.FullName; }
		}
	}

	public class DiskFile : AbstractFile
	{
		public DiskFile(string path)
		{
			info = new FileInfo(path);
		}

		public Stream OpenRead()
		{
			return info.OpenRead();
		}

		public void Delete()
		{
			info.Delete();
		}
	}

	public class DiskFolder
	{
		private DirectoryInfo info;

		public DiskFolder(string path)
		{
			info = new DirectoryInfo(path);
		}

		public bool Exists
		{
			get { return info.Exists; }
		}

		public AbstractFile[] GetFiles(bool recursive, string filter)
		{
			FileInfo[] found = info.GetFiles(filter, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
			AbstractFile[] files = new AbstractFile[found.Length];
			for (int i = 0; i < found.Length; i++)
			{
				files[i] = new DiskFile(found[i].FullName);
			}
			return files;
		}

		public AbstractFile GetFile(string name)
		{
			return new DiskFile(Path.Combine(info.FullName, name));
		}
	}
}
