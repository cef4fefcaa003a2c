using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SVCD2DVDMPG.Tests
{
	/// <summary>
	/// Makes the clips once with the installed tools: clip.mpg (SVCD, MPEG-2 480x480 with 44.1 kHz
	/// audio), disc.bin and disc.cue (that clip as an SVCD image) and vcd.mpg (VCD, MPEG-1).
	/// </summary>
	public class Media
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public Media()
		{
			Directory.CreateDirectory(folder);
			Process sh = Process.Start(new ProcessStartInfo("sh", "-e -c \"" +
				"y4mcolorbars -n 30 -W 480 -H 480 -S 420mpeg2 | mpeg2enc -f 4 -a 2 -o svcd.m2v; " +
				"y4mcolorbars -n 15 -W 352 -H 240 -S 420jpeg | mpeg2enc -f 1 -o vcd.m1v; " +
				"sox -n -r 44100 -c 2 -b 16 tone.wav synth 1 sine 440; mp2enc -V -o tone.mp2 < tone.wav; " +
				"mplex -f 4 -o clip.mpg svcd.m2v tone.mp2; mplex -f 1 -o vcd.mpg vcd.m1v tone.mp2; " +
				"vcdimager -t svcd -c disc.cue -b disc.bin clip.mpg\"") { WorkingDirectory = folder, UseShellExecute = false });
			sh.WaitForExit();
			if (sh.ExitCode != 0)
				throw new Exception("The clips could not be made");
		}

		/// <summary>
		/// A new working folder holding copies of the named clips.
		/// </summary>
		public string Folder(params string[] names)
		{
			string working = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(working);
			foreach (string name in names)
				File.Copy(Path.Combine(folder, name), Path.Combine(working, name));
			return working;
		}

		/// <summary>
		/// The byte after each 00 00 01 B3 sequence header start code.
		/// </summary>
		public static List<int> HeaderBytes(string path)
		{
			byte[] data = File.ReadAllBytes(path);
			List<int> found = new List<int>();
			for (int i = 0; i + 4 < data.Length; i++)
				if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1 && data[i + 3] == 0xb3)
					found.Add(data[i + 4]);
			return found;
		}
	}
}
