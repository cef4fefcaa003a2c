/*
 * Runs whole conversions end to end: each test copies clips from the Media fixture, built once for
 * the class, into a fresh folder, starts the program on it through ProgramRun, sets controls by
 * field name and clicks Start. It then checks the Log text, the files left behind and the byte
 * after each sequence header. That byte is the top eight bits of the 12-bit horizontal size, so
 * 22, 30 and 45 mean widths 352, 480 and 720.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SVCD2DVDMPG.Tests
{
	public class ConversionTests : IClassFixture<Media>
	{
		private readonly Media media;

		public ConversionTests(Media media)
		{
			this.media = media;
		}

		[Fact]
		public void BinToElementaryStreamsRemovesIntermediateFiles()
		{
			string folder = media.Folder("disc.bin", "disc.cue");
			string log = Convert(folder, "rbESBIN");
			Assert.Contains("Ripping SVCD images (step 1 of 4)", log);
			Assert.Contains("Patching video stream sequence headers (step 4 of 4)", log);
			Assert.Contains("disc_01_DVD.mpv\n  Mpeg 2 Video File", log);
			Assert.Contains("Patched 1 headers", log);
			Assert.Contains("Complete", log);
			Assert.Equal(new[] { "disc.bin", "disc.cue", "disc_01_DVD.mpa", "disc_01_DVD.mpv" }, Names(folder));
			// Only the first header changes: 22 is 352 >> 4 (0x160), while the second keeps 30
			// from the clip's 480 (0x1E0).
			Assert.Equal(new[] { 22, 30 }, Media.HeaderBytes(Path.Combine(folder, "disc_01_DVD.mpv")));
			// Bits 3 and 2 of the third MPEG audio header byte give the rate: 01 is 48 kHz.
			Assert.Equal(1, (File.ReadAllBytes(Path.Combine(folder, "disc_01_DVD.mpa"))[2] >> 2) & 3);
		}

		[Fact]
		public void BinToProgramStreamKeepsIntermediateFilesWhenAsked()
		{
			string folder = media.Folder("disc.bin", "disc.cue");
			// Convert sets cbCleanUp to unchecked rather than checked, so disc.xml and the ripped
			// disc_01.mpg stay.
			string log = Convert(folder, "rbPSBIN", "cbCleanUp");
			Assert.Contains("Multipexing elementry streams (step 4 of 5)", log);
			// The ripped file's details are read on the UI thread while the run goes on, so only
			// a kept one is sure to be there.
			Assert.Contains("disc_01.mpg\n  Mpeg 2 Program Stream File", log);
			Assert.Contains("48000 Hz", log);
			Assert.Equal(new[] { "disc.bin", "disc.cue", "disc.xml", "disc_01.mpg", "disc_01_DVD.mpa", "disc_01_DVD.mpg", "disc_01_DVD.mpv" }, Names(folder));
			Assert.Equal(22, Media.HeaderBytes(Path.Combine(folder, "disc_01_DVD.mpg"))[0]);
		}

		[Fact]
		public void MpgToElementaryStreamsTakesTheSuffixesAndPatchesEveryHeader()
		{
			string folder = media.Folder("clip.mpg");
			// Both headers become 45, which is 720 >> 4 (0x2D0), and the suffixes replace _DVD.mpv
			// and _DVD.mpa.
			Convert(folder, "rbESMPG", "rbPatchWholeFile", "rbHozRes720", "txtESVideoSuffix=.video.m2v", "txtESAudioSuffix=.audio.mp2");
			Assert.Equal(new[] { "clip.audio.mp2", "clip.mpg", "clip.video.m2v" }, Names(folder));
			Assert.Equal(new[] { 45, 45 }, Media.HeaderBytes(Path.Combine(folder, "clip.video.m2v")));
		}

		[Fact]
		public void MpgToProgramStreamKeepsTheSource()
		{
			string folder = media.Folder("clip.mpg");
			string log = Convert(folder, "rbPSMPG", "txtPSSuffix=.dvd.mpg");
			Assert.Contains("48000 Hz", log);
			Assert.Equal(new[] { "clip.dvd.mpg", "clip.mpg" }, Names(folder));
			Assert.Equal(22, Media.HeaderBytes(Path.Combine(folder, "clip.dvd.mpg"))[0]);
		}

		[Fact]
		public void VcdSourcesAreConvertedButNotPatched()
		{
			string folder = media.Folder("vcd.mpg");
			// The header stays 22, the 352 width of the VCD clip, even though whole-file patching
			// to 720 is chosen.
			string log = Convert(folder, "rbTypeVCD", "rbESMPG", "rbPatchWholeFile", "rbHozRes720");
			Assert.DoesNotContain("Patching", log);
			Assert.Equal(new[] { "vcd.mpg", "vcd_DVD.mpa", "vcd_DVD.mpv" }, Names(folder));
			Assert.Equal(new[] { 22 }, Media.HeaderBytes(Path.Combine(folder, "vcd_DVD.mpv")));
		}

		[Fact]
		public void StartStopsOnAMissingFolderOrWithoutSources()
		{
			string folder = media.Folder("clip.mpg");
			using (ProgramRun run = new ProgramRun(false, folder))
			{
				run.Driver.Click("btnStart");
				// The default input is BIN, so a folder with only clip.mpg stops the run with this
				// message and leaves the folder untouched.
				Assert.Equal("(S)VCD2DVDMPG Status: No *.bin files in: " + folder, run.Driver.CloseDialog());
				run.Driver.WaitFor("tabSettings", "Enabled", true);
				Assert.DoesNotContain("Demultipexing", run.Driver.WaitForLog("Ripping"));
			}
			Assert.Equal(new[] { "clip.mpg" }, Names(folder));
			using (ProgramRun run = new ProgramRun(false, folder + "/missing"))
			{
				run.Driver.Click("btnStart");
				Assert.Equal("(S)VCD2DVDMPG Status: Directory does not exist: " + folder + "/missing", run.Driver.CloseDialog());
			}
		}

		/// <summary>
		/// Checks each choice (or, with "name=text", types the text) and runs Start to the end.
		/// </summary>
		private static string Convert(string folder, params string[] settings)
		{
			using (ProgramRun run = new ProgramRun(false, folder))
			{
				foreach (string setting in settings)
				{
					// A text holding a second '=' splits into more than two parts and is taken as
					// a control name to check.
					string[] pair = setting.Split('=');
					if (pair.Length == 2)
						run.Driver.Set(pair[0], "Text", pair[1]);
					else
						run.Driver.Set(setting, "Checked", setting != "cbCleanUp");
				}
				run.Driver.Click("btnStart");
				// Start waits for the end of the run, which gives back the settings.
				Assert.Equal(false, run.Driver.Get("btnStart", "Enabled"));
				// WaitForLog allows up to 300 seconds for the closing duration line.
				string log = run.Driver.WaitForLog("============ Duration");
				run.Driver.WaitFor("tabSettings", "Enabled", true);
				Assert.Equal(true, run.Driver.Get("btnStart", "Enabled"));
				return log;
			}
		}

		private static string[] Names(string folder)
		{
			// Ordinal order keeps the expected arrays fixed: '.' (0x2E) sorts before '_' (0x5F),
			// so disc.xml comes before disc_01.mpg.
			return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
		}
	}
}
