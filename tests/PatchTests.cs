using System;
using System.IO;
using Xunit;

namespace SVCD2DVDMPG.Tests
{
	public class PatchTests
	{
		/// <summary>
		/// 480 re-patches the .vob files but menu VOBs (names ending 0.vob or ts.vob): the first
		/// header only, every header (one of them across the 64 KB reads of Entire file), or none.
		/// The worker thread changes no control itself.
		/// </summary>
		[Theory]
		[InlineData("rbPatch1stHeader", new[] { 30, 0, 0 }, new[] { 30 })]
		[InlineData("rbPatchWholeFile", new[] { 30, 30, 30 }, new[] { 30 })]
		[InlineData("rbPatchNone", new[] { 0, 0, 0 }, new[] { 0 })]
		public void RePatchVobsTo480(string patch, int[] large, int[] small)
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			foreach (string name in new[] { "VTS_01_1.vob", "VTS_01_0.vob", "VIDEO_TS.vob" })
				WriteHeaders(Path.Combine(folder, name), 70000, 1500, 65534, 69000);
			// Shorter than one 1024-byte read of the 1st header search.
			WriteHeaders(Path.Combine(folder, "VTS_02_1.vob"), 600, 100);

			using (ProgramRun run = new ProgramRun(false, folder))
			{
				run.Driver.CheckCrossThreadCalls();
				run.Driver.Set("rbHozRes480", "Checked", true);
				Assert.Contains("*ONLY* want to repatch *.vob files to 480", run.Driver.CloseDialog());
				run.Driver.Set(patch, "Checked", true);
				run.Driver.Click("btnStart");
				run.Driver.WaitForLog("============ Duration");
			}
			Assert.Equal(large, Media.HeaderBytes(Path.Combine(folder, "VTS_01_1.vob")));
			Assert.Equal(small, Media.HeaderBytes(Path.Combine(folder, "VTS_02_1.vob")));
			Assert.Equal(new[] { 0, 0, 0 }, Media.HeaderBytes(Path.Combine(folder, "VTS_01_0.vob")));
			Assert.Equal(new[] { 0, 0, 0 }, Media.HeaderBytes(Path.Combine(folder, "VIDEO_TS.vob")));
		}

		private static void WriteHeaders(string path, int length, params int[] offsets)
		{
			// FF filler, on which mpgtx -i (the Log's file details) gives up at once; zeros make it
			// loop.
			byte[] data = new byte[length];
			for (int i = 0; i < length; i++)
				data[i] = 0xff;
			foreach (int offset in offsets)
			{
				data[offset] = 0;
				data[offset + 1] = 0;
				data[offset + 2] = 1;
				data[offset + 3] = 0xb3;
				data[offset + 4] = 0;
			}
			File.WriteAllBytes(path, data);
		}
	}
}
