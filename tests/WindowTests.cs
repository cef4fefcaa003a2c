/*
 * Checks the main window itself rather than conversions: its start-up state, when the About box
 * opens, and how the status bar and resolution buttons follow the radio buttons. Each test starts
 * its own ProgramRun, and FirstTime false keeps the About box from opening on start.
 */
using System;
using Xunit;

namespace SVCD2DVDMPG.Tests
{
	public class WindowTests
	{
		[Fact]
		public void WindowOpensWithTheArgumentsFolder()
		{
			// The folder argument, space included, lands whole in txtDirectory.
			using (ProgramRun run = new ProgramRun(false, "/tmp/svcd folder"))
			{
				Assert.True(run.Driver.MainWindowOnly());
				Assert.Equal("/tmp/svcd folder", run.Driver.Get("txtDirectory", "Text"));
				Assert.Equal("Settings", run.Driver.Get("tabSettings", "Title"));
				Assert.Equal("Log", run.Driver.Get("tabLog", "Title"));
				Assert.Equal("IN: BIN(SVCD)", run.Driver.Get("statusBarPanelInput", "Text"));
			}
		}

		[Fact]
		public void AboutShowsOnTheFirstStartOnlyAndFromHelp()
		{
			using (ProgramRun run = new ProgramRun(true))
			{
				// About has no msgbox_text field, so CloseDialog returns its title followed by an
				// empty message.
				Assert.Equal("About (S)VCD2DVDMPG: ", run.Driver.CloseDialog());
			}
			// Null leaves FirstTime as the first start left it, and no About box may show this
			// time.
			using (ProgramRun run = new ProgramRun(null))
			{
				Assert.True(run.Driver.MainWindowOnly());
				run.Driver.Click("menuCommandHelpAbout");
				Assert.Equal("About (S)VCD2DVDMPG: ", run.Driver.CloseDialog());
			}
		}

		[Fact]
		public void StatusBarFollowsTheChoices()
		{
			using (ProgramRun run = new ProgramRun(false))
			{
				run.Driver.Set("rbTypeVCD", "Checked", true);
				run.Driver.Set("rbPSMPG", "Checked", true);
				Assert.Equal("IN: MPG (VCD)", run.Driver.Get("statusBarPanelInput", "Text"));
				Assert.Equal("OUT:PS MPEG-1, 48 KHz MPEG-Audio", run.Driver.Get("statusBarPanelOutput", "Text"));
				run.Driver.Set("rbTypeSVCD", "Checked", true);
				run.Driver.Set("rbESBIN", "Checked", true);
				Assert.Equal("IN: BIN(SVCD)", run.Driver.Get("statusBarPanelInput", "Text"));
				Assert.Equal("OUT:ES MPEG-2, 48 KHz MPEG-Audio", run.Driver.Get("statusBarPanelOutput", "Text"));
			}
		}

		[Fact]
		public void PatchNoneDisablesTheResolutions()
		{
			using (ProgramRun run = new ProgramRun(false))
			{
				// rbPatchNone disables all three widths; picking a patch mode again enables them.
				run.Driver.Set("rbPatchNone", "Checked", true);
				Assert.Equal(false, run.Driver.Get("rbHozRes352", "Enabled"));
				Assert.Equal(false, run.Driver.Get("rbHozRes480", "Enabled"));
				Assert.Equal(false, run.Driver.Get("rbHozRes720", "Enabled"));
				run.Driver.Set("rbPatchWholeFile", "Checked", true);
				Assert.Equal(true, run.Driver.Get("rbHozRes720", "Enabled"));
			}
		}
	}
}
