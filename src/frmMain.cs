/*
 * Converts VCD or SVCD sources in one folder into DVD-ready MPEG files by running external
 * command-line tools from a background thread. Start takes a snapshot of the settings and launches
 * ExecuteProcess. That method rips BIN images or collects MPG files, then demultiplexes, decodes,
 * resamples and re-encodes the audio at 48 kHz, optionally multiplexes a program stream, and
 * finally overwrites the byte after the sequence header start code. Every stage reads or extends
 * one shared list of base paths without extension, and builds its file names by appending fixed or
 * user-set suffixes. Log lines, progress and file details reach the UI through BeginInvoke on
 * static delegates, and EndRun re-enables the settings when a run stops.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;

using Xceed.FileSystem;

using CP.Windows.Forms;
using Crownwood.Magic.Controls;
using Crownwood.Magic.Menus;
using Crownwood.Magic.Common;

namespace _S_VCD2DVDMPG
{
	/// <summary>
	/// Summary description for frmMain.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		
		/// <summary>
		/// Command-line arguments saved by Main. If there is a first argument, frmMain_Load uses it
		/// to prefill the directory box.
		/// </summary>
		private static string[] m_Args;

		/// <summary>
		/// The single form instance. The static delegate targets and the worker thread use it to
		/// call BeginInvoke and to reach controls.
		/// </summary>
		private static frmMain mainForm;
		/// <summary>
		/// Part of the per-user registry path that holds the first-run flag and the optional
		/// version value.
		/// </summary>
		internal const string COMPANYNAME = "Talnenex";

		private System.Windows.Forms.Button btnStart;
		private Crownwood.Magic.Controls.TabControl tabControlMain;
		private Crownwood.Magic.Controls.TabPage tabSettings;
		/// <summary>
		/// Holds the tool currently being run. Each stage replaces it with a new Process and waits
		/// for it to exit before going on, so tools run one after another.
		/// </summary>
		private static Process m_Process;
		
		private delegate void WriteLogDelegate(string s);
		private delegate void UpdateDetailsDelegate(FileInfo mpgFile);
		private delegate void UpdateProgressDelegate(int position, int length);
		
		/// <summary>
		/// Bound to static methods so the worker can queue UI work with mainForm.BeginInvoke. The
		/// targets reach the controls through mainForm.
		/// </summary>
		private static UpdateDetailsDelegate CallUpdateDetails = new UpdateDetailsDelegate(UpdateDetails);
		private static WriteLogDelegate CallWriteLog = new WriteLogDelegate(WriteLog);
		private static MethodInvoker CallEndRun = new MethodInvoker(EndRun);
		private static UpdateProgressDelegate CallUpdateProgress = new UpdateProgressDelegate(UpdateProgress);
		
		private Thread TExecProcess;

		private enum VCDType { SVCD, VCD };
		/// <summary>
		/// RePatchVOBs skips conversion and only patches headers in VOB files. It is set while the
		/// 480 button is checked.
		/// </summary>
		private enum ExecutionMode { Normal, RePatchVOBs };
		private enum SourceType { BIN, MPG };
		private enum OutputType { ES, PS };
		
		private System.Windows.Forms.TextBox txtDirectory;
		/// <summary>
		/// When true, each stage logs the command line it is about to run.
		/// </summary>
		private bool _DEBUG = false;
		/// <summary>
		/// Controls deletion of the intermediate audio files in ReSample. The other deletions
		/// follow the cbCleanUp check box.
		/// </summary>
		private bool _CLEANUP = true;
		private System.Windows.Forms.RichTextBox txtMpgDetails;
		/// <summary>
		/// Base paths shared by all stages: full paths with the extension removed, or whole VOB
		/// paths in re-patch mode. It is filled by the first stage, read by the later ones, and
		/// cleared at both start and end of a run.
		/// </summary>
		private ArrayList baseFilenames2Process = new ArrayList();
		private System.Windows.Forms.StatusBar statusBar1;
		private Crownwood.Magic.Controls.TabPage tabLog;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox txtESAudioSuffix;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtESVideoSuffix;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtPSSuffix;
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList1;
		private CP.Windows.Forms.ShellFolderBrowser oFolderBrowser;
		private System.Windows.Forms.RadioButton rbPSBIN;
		private System.Windows.Forms.RadioButton rbPSMPG;
		private System.Windows.Forms.RadioButton rbESBIN;
		private System.Windows.Forms.RadioButton rbESMPG;
		/// <summary>
		/// Copied from the suffix text boxes in btnStart_Click, so the worker uses the values that
		/// were set when the run began.
		/// </summary>
		private string PSSuffix;
		private string ESVideoSuffix;
		private string ESAudioSuffix;
		private System.Windows.Forms.StatusBarPanel statusBarPanelOutput;
		
		private System.Windows.Forms.StatusBarPanel statusBarPanelInput;
		/// <summary>
		/// Set to the chosen folder at Start and used as the working directory for every tool.
		/// Relative output names, such as the XML in Bin2Mpg, therefore land there.
		/// </summary>
		private string WorkingDirectory;
		
		/// <summary>
		/// The current-user hive, so settings are stored per user.
		/// </summary>
		private static Microsoft.Win32.RegistryKey regKeyCurrentUser = Microsoft.Win32.Registry.CurrentUser;
		/// <summary>
		/// CreateSubKey opens the key, or creates it on first run, under the current-user hive.
		/// </summary>
		private Microsoft.Win32.RegistryKey regKey = regKeyCurrentUser.CreateSubKey("SOFTWARE\\" + COMPANYNAME + "\\SVCD2DVDMPG");
		
		private Crownwood.Magic.Menus.MenuControl menuControl1;
		private Crownwood.Magic.Menus.MenuCommand menuCommandHelp;
		private Crownwood.Magic.Menus.MenuCommand menuCommandHelpReadMe;
		private Crownwood.Magic.Menus.MenuCommand menuCommandHelpAbout;
		private System.Windows.Forms.RadioButton rbHozRes480;
		private System.Windows.Forms.RadioButton rbHozRes720;
		private System.Windows.Forms.RadioButton rbHozRes352;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.CheckBox cbCleanUp;
		private System.Windows.Forms.Button btnAddDirectory;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton rbPatchWholeFile;
		private System.Windows.Forms.RadioButton rbPatch1stHeader;
		/// <summary>
		/// The byte written at offset 4 of each patched sequence header. It is chosen in
		/// btnStart_Click from the checked resolution button.
		/// </summary>
		private int HozRes;
		
		private VCDType vcdType;
		private ExecutionMode Mode;
		private SourceType sourceType;
		private OutputType outputType;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.RadioButton rbTypeSVCD;
		private System.Windows.Forms.RadioButton rbTypeVCD;
		private System.Windows.Forms.ToolTip toolTip1;
		private Crownwood.Magic.Menus.MenuCommand menuCommandDonate;
		private Crownwood.Magic.Menus.MenuCommand menuCommandDonation;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.GroupBox gbPatch;
		private System.Windows.Forms.RadioButton rbPatchNone;

		/// <summary>
		/// Fills shortPath with the 8.3 form of an existing path. LFN2SFN is the caller.
		/// </summary>
		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
			public static extern int GetShortPathName(
			[MarshalAs(UnmanagedType.LPTStr)] string path,
			[MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath,
			int shortPathLength );
		
		/// <summary>
		/// Used only for the "step n of m" log lines. Each stage pre-increments currentStep, and
		/// the In/Out, 480 and None handlers set totalSteps.
		/// </summary>
		private int currentStep = 0;
		private int totalSteps = 4;

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Set once here, before any worker stage creates DiskFolder or DiskFile objects.
			Licenser.LicenseKey = "XXXXX-XXXXX-XXXXX-XXXX";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
			this.tabControlMain = new Crownwood.Magic.Controls.TabControl();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.tabSettings = new Crownwood.Magic.Controls.TabPage();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.rbPSBIN = new System.Windows.Forms.RadioButton();
			this.rbPSMPG = new System.Windows.Forms.RadioButton();
			this.rbESMPG = new System.Windows.Forms.RadioButton();
			this.rbESBIN = new System.Windows.Forms.RadioButton();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.rbTypeSVCD = new System.Windows.Forms.RadioButton();
			this.rbTypeVCD = new System.Windows.Forms.RadioButton();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.cbCleanUp = new System.Windows.Forms.CheckBox();
			this.txtDirectory = new System.Windows.Forms.TextBox();
			this.btnAddDirectory = new System.Windows.Forms.Button();
			this.gbPatch = new System.Windows.Forms.GroupBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.rbPatchNone = new System.Windows.Forms.RadioButton();
			this.rbPatch1stHeader = new System.Windows.Forms.RadioButton();
			this.rbPatchWholeFile = new System.Windows.Forms.RadioButton();
			this.rbHozRes480 = new System.Windows.Forms.RadioButton();
			this.rbHozRes720 = new System.Windows.Forms.RadioButton();
			this.rbHozRes352 = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtPSSuffix = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtESVideoSuffix = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtESAudioSuffix = new System.Windows.Forms.TextBox();
			this.tabLog = new Crownwood.Magic.Controls.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.txtMpgDetails = new System.Windows.Forms.RichTextBox();
			this.btnStart = new System.Windows.Forms.Button();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanelInput = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanelOutput = new System.Windows.Forms.StatusBarPanel();
			this.oFolderBrowser = new CP.Windows.Forms.ShellFolderBrowser();
			this.menuControl1 = new Crownwood.Magic.Menus.MenuControl();
			this.menuCommandHelp = new Crownwood.Magic.Menus.MenuCommand();
			this.menuCommandHelpReadMe = new Crownwood.Magic.Menus.MenuCommand();
			this.menuCommandHelpAbout = new Crownwood.Magic.Menus.MenuCommand();
			this.menuCommandDonate = new Crownwood.Magic.Menus.MenuCommand();
			this.menuCommandDonation = new Crownwood.Magic.Menus.MenuCommand();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.tabControlMain.SuspendLayout();
			this.tabSettings.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.gbPatch.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.tabLog.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelInput)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelOutput)).BeginInit();
			this.SuspendLayout();
			// 
			// tabControlMain
			// 
			this.tabControlMain.IDEPixelArea = true;
			this.tabControlMain.IDEPixelBorder = true;
			this.tabControlMain.ImageList = this.imageList1;
			this.tabControlMain.Location = new System.Drawing.Point(0, 32);
			this.tabControlMain.Multiline = true;
			this.tabControlMain.MultilineFullWidth = true;
			this.tabControlMain.Name = "tabControlMain";
			this.tabControlMain.SelectedIndex = 0;
			this.tabControlMain.SelectedTab = this.tabSettings;
			this.tabControlMain.Size = new System.Drawing.Size(360, 312);
			this.tabControlMain.TabIndex = 0;
			this.tabControlMain.TabPages.AddRange(new Crownwood.Magic.Controls.TabPage[] {
																							 this.tabSettings,
																							 this.tabLog});
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
			// 
			// tabSettings
			// 
			this.tabSettings.Controls.Add(this.groupBox3);
			this.tabSettings.Controls.Add(this.groupBox6);
			this.tabSettings.Controls.Add(this.groupBox5);
			this.tabSettings.Controls.Add(this.gbPatch);
			this.tabSettings.Controls.Add(this.groupBox2);
			this.tabSettings.ImageIndex = 0;
			this.tabSettings.Location = new System.Drawing.Point(2, 2);
			this.tabSettings.Name = "tabSettings";
			this.tabSettings.Size = new System.Drawing.Size(356, 285);
			this.tabSettings.TabIndex = 8;
			this.tabSettings.Title = "Settings";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.rbPSBIN);
			this.groupBox3.Controls.Add(this.rbPSMPG);
			this.groupBox3.Controls.Add(this.rbESMPG);
			this.groupBox3.Controls.Add(this.rbESBIN);
			this.groupBox3.Location = new System.Drawing.Point(7, 104);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(177, 92);
			this.groupBox3.TabIndex = 8;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "In/Out";
			// 
			// rbPSBIN
			// 
			this.rbPSBIN.Location = new System.Drawing.Point(8, 19);
			this.rbPSBIN.Name = "rbPSBIN";
			this.rbPSBIN.Size = new System.Drawing.Size(78, 27);
			this.rbPSBIN.TabIndex = 3;
			this.rbPSBIN.Text = "BIN -> PS";
			this.toolTip1.SetToolTip(this.rbPSBIN, "Using (S)VCD BIN images, create MPEG program streams (PS).\r\n\r\nThese are multiple" +
				"xed video & audio MPEG files. These are what you would consider a standard mpg m" +
				"ovie.\r\n\r\nUse this is your DVD authoring package supports it.\r\n(DVD MovieFactor" +
				"y 2 etc).");
			this.rbPSBIN.CheckedChanged += new System.EventHandler(this.rbPSBIN_CheckedChanged);
			// 
			// rbPSMPG
			// 
			this.rbPSMPG.Location = new System.Drawing.Point(8, 56);
			this.rbPSMPG.Name = "rbPSMPG";
			this.rbPSMPG.Size = new System.Drawing.Size(78, 28);
			this.rbPSMPG.TabIndex = 4;
			this.rbPSMPG.Text = "MPG -> PS";
			this.toolTip1.SetToolTip(this.rbPSMPG, @"Using (S)VCD MPEG files, create MPEG program streams (PS).

These are multiplexed video & audio MPEG files. These are what you would consider a standard mpg movie.

Use this is your DVD authoring package supports it.
(DVD MovieFactory 2 etc).");
			this.rbPSMPG.CheckedChanged += new System.EventHandler(this.rbPSMPG_CheckedChanged);
			// 
			// rbESMPG
			// 
			this.rbESMPG.Location = new System.Drawing.Point(94, 56);
			this.rbESMPG.Name = "rbESMPG";
			this.rbESMPG.Size = new System.Drawing.Size(80, 28);
			this.rbESMPG.TabIndex = 6;
			this.rbESMPG.Text = "MPG -> ES";
			this.toolTip1.SetToolTip(this.rbESMPG, "Using (S)VCD MPEG files, create MPEG elementry streams (ES).\r\n\r\nThese are seperat" +
				"e video & audio MPEG streams.\r\n\r\nUse this is your DVD authoring package suppor" +
				"ts it.\r\n(DVDMaestro, SpruceUp, IfoEdit etc...).");
			this.rbESMPG.CheckedChanged += new System.EventHandler(this.rbESMPG_CheckedChanged);
			// 
			// rbESBIN
			// 
			this.rbESBIN.Checked = true;
			this.rbESBIN.Location = new System.Drawing.Point(94, 19);
			this.rbESBIN.Name = "rbESBIN";
			this.rbESBIN.Size = new System.Drawing.Size(80, 27);
			this.rbESBIN.TabIndex = 5;
			this.rbESBIN.TabStop = true;
			this.rbESBIN.Text = "BIN -> ES";
			this.toolTip1.SetToolTip(this.rbESBIN, @"Using (S)VCD BIN images, create MPEG elementry streams (ES).

These are seperate video & audio MPEG streams.

Use this is your DVD authoring package supports it.
(DVDMaestro, SpruceUp, IfoEdit etc...).");
			this.rbESBIN.CheckedChanged += new System.EventHandler(this.rbESBIN_CheckedChanged);
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.rbTypeSVCD);
			this.groupBox6.Controls.Add(this.rbTypeVCD);
			this.groupBox6.Location = new System.Drawing.Point(7, 64);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(345, 40);
			this.groupBox6.TabIndex = 11;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "VCD/SVCD";
			// 
			// rbTypeSVCD
			// 
			this.rbTypeSVCD.Checked = true;
			this.rbTypeSVCD.Location = new System.Drawing.Point(108, 16);
			this.rbTypeSVCD.Name = "rbTypeSVCD";
			this.rbTypeSVCD.Size = new System.Drawing.Size(56, 16);
			this.rbTypeSVCD.TabIndex = 3;
			this.rbTypeSVCD.TabStop = true;
			this.rbTypeSVCD.Text = "SVCD";
			this.toolTip1.SetToolTip(this.rbTypeSVCD, "Source is a MPEG-2 SVCD.");
			this.rbTypeSVCD.CheckedChanged += new System.EventHandler(this.rbTypeSVCD_CheckedChanged);
			// 
			// rbTypeVCD
			// 
			this.rbTypeVCD.Location = new System.Drawing.Point(188, 16);
			this.rbTypeVCD.Name = "rbTypeVCD";
			this.rbTypeVCD.Size = new System.Drawing.Size(48, 16);
			this.rbTypeVCD.TabIndex = 3;
			this.rbTypeVCD.Text = "VCD";
			this.toolTip1.SetToolTip(this.rbTypeVCD, "Source is a MPEG-1 VCD.");
			this.rbTypeVCD.CheckedChanged += new System.EventHandler(this.rbTypeVCD_CheckedChanged);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.cbCleanUp);
			this.groupBox5.Controls.Add(this.txtDirectory);
			this.groupBox5.Controls.Add(this.btnAddDirectory);
			this.groupBox5.Location = new System.Drawing.Point(7, 0);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(345, 64);
			this.groupBox5.TabIndex = 10;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Working directory";
			// 
			// cbCleanUp
			// 
			this.cbCleanUp.Checked = true;
			this.cbCleanUp.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbCleanUp.Location = new System.Drawing.Point(93, 40);
			this.cbCleanUp.Name = "cbCleanUp";
			this.cbCleanUp.Size = new System.Drawing.Size(159, 19);
			this.cbCleanUp.TabIndex = 8;
			this.cbCleanUp.Text = "Remove Intermediate files";
			this.toolTip1.SetToolTip(this.cbCleanUp, "Remove all files created in the multiple steps.\r\nWill not remove source files.");
			// 
			// txtDirectory
			// 
			this.txtDirectory.Enabled = false;
			this.txtDirectory.Location = new System.Drawing.Point(5, 19);
			this.txtDirectory.Name = "txtDirectory";
			this.txtDirectory.Size = new System.Drawing.Size(307, 21);
			this.txtDirectory.TabIndex = 0;
			this.txtDirectory.Text = "";
			this.toolTip1.SetToolTip(this.txtDirectory, "Source and destination directory.");
			// 
			// btnAddDirectory
			// 
			this.btnAddDirectory.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnAddDirectory.BackgroundImage")));
			this.btnAddDirectory.Location = new System.Drawing.Point(312, 17);
			this.btnAddDirectory.Name = "btnAddDirectory";
			this.btnAddDirectory.Size = new System.Drawing.Size(24, 24);
			this.btnAddDirectory.TabIndex = 7;
			this.toolTip1.SetToolTip(this.btnAddDirectory, "Browse");
			this.btnAddDirectory.Click += new System.EventHandler(this.btnAddDirectory_Click);
			// 
			// gbPatch
			// 
			this.gbPatch.Controls.Add(this.panel1);
			this.gbPatch.Controls.Add(this.rbHozRes480);
			this.gbPatch.Controls.Add(this.rbHozRes720);
			this.gbPatch.Controls.Add(this.rbHozRes352);
			this.gbPatch.Location = new System.Drawing.Point(192, 104);
			this.gbPatch.Name = "gbPatch";
			this.gbPatch.Size = new System.Drawing.Size(160, 92);
			this.gbPatch.TabIndex = 9;
			this.gbPatch.TabStop = false;
			this.gbPatch.Text = "Horizontal Res patch value";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.rbPatchNone);
			this.panel1.Controls.Add(this.rbPatch1stHeader);
			this.panel1.Controls.Add(this.rbPatchWholeFile);
			this.panel1.Location = new System.Drawing.Point(56, 19);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(101, 69);
			this.panel1.TabIndex = 3;
			// 
			// rbPatchNone
			// 
			this.rbPatchNone.Location = new System.Drawing.Point(8, 47);
			this.rbPatchNone.Name = "rbPatchNone";
			this.rbPatchNone.Size = new System.Drawing.Size(79, 19);
			this.rbPatchNone.TabIndex = 2;
			this.rbPatchNone.Text = "None";
			this.toolTip1.SetToolTip(this.rbPatchNone, "Patch no headers.");
			this.rbPatchNone.CheckedChanged += new System.EventHandler(this.rbPatchNone_CheckedChanged);
			// 
			// rbPatch1stHeader
			// 
			this.rbPatch1stHeader.Checked = true;
			this.rbPatch1stHeader.Location = new System.Drawing.Point(8, 23);
			this.rbPatch1stHeader.Name = "rbPatch1stHeader";
			this.rbPatch1stHeader.Size = new System.Drawing.Size(79, 19);
			this.rbPatch1stHeader.TabIndex = 1;
			this.rbPatch1stHeader.TabStop = true;
			this.rbPatch1stHeader.Text = "1st Header";
			this.toolTip1.SetToolTip(this.rbPatch1stHeader, "Patch first header only.");
			this.rbPatch1stHeader.CheckedChanged += new System.EventHandler(this.rbPatch1stHeader_CheckedChanged);
			// 
			// rbPatchWholeFile
			// 
			this.rbPatchWholeFile.Location = new System.Drawing.Point(8, -2);
			this.rbPatchWholeFile.Name = "rbPatchWholeFile";
			this.rbPatchWholeFile.Size = new System.Drawing.Size(84, 28);
			this.rbPatchWholeFile.TabIndex = 0;
			this.rbPatchWholeFile.Text = "Entire file";
			this.toolTip1.SetToolTip(this.rbPatchWholeFile, "Patch entire files.");
			this.rbPatchWholeFile.CheckedChanged += new System.EventHandler(this.rbPatchWholeFile_CheckedChanged);
			// 
			// rbHozRes480
			// 
			this.rbHozRes480.Location = new System.Drawing.Point(8, 44);
			this.rbHozRes480.Name = "rbHozRes480";
			this.rbHozRes480.Size = new System.Drawing.Size(46, 18);
			this.rbHozRes480.TabIndex = 2;
			this.rbHozRes480.Text = "480";
			this.toolTip1.SetToolTip(this.rbHozRes480, "Re-Patch to 480 (horizontal)");
			this.rbHozRes480.CheckedChanged += new System.EventHandler(this.rbHozRes480_CheckedChanged);
			// 
			// rbHozRes720
			// 
			this.rbHozRes720.Location = new System.Drawing.Point(8, 66);
			this.rbHozRes720.Name = "rbHozRes720";
			this.rbHozRes720.Size = new System.Drawing.Size(46, 19);
			this.rbHozRes720.TabIndex = 1;
			this.rbHozRes720.Text = "720";
			this.toolTip1.SetToolTip(this.rbHozRes720, "Patch to 720 (horizontal)");
			// 
			// rbHozRes352
			// 
			this.rbHozRes352.Checked = true;
			this.rbHozRes352.Location = new System.Drawing.Point(8, 20);
			this.rbHozRes352.Name = "rbHozRes352";
			this.rbHozRes352.Size = new System.Drawing.Size(46, 19);
			this.rbHozRes352.TabIndex = 0;
			this.rbHozRes352.TabStop = true;
			this.rbHozRes352.Text = "352";
			this.toolTip1.SetToolTip(this.rbHozRes352, "Patch to 352 (horizontal)");
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.txtPSSuffix);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.txtESVideoSuffix);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.txtESAudioSuffix);
			this.groupBox2.Location = new System.Drawing.Point(90, 194);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(177, 88);
			this.groupBox2.TabIndex = 5;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "File Suffixes";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(39, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(21, 17);
			this.label3.TabIndex = 5;
			this.label3.Text = "PS:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtPSSuffix
			// 
			this.txtPSSuffix.Location = new System.Drawing.Point(63, 64);
			this.txtPSSuffix.Name = "txtPSSuffix";
			this.txtPSSuffix.Size = new System.Drawing.Size(85, 21);
			this.txtPSSuffix.TabIndex = 4;
			this.txtPSSuffix.Text = "_DVD.mpg";
			this.toolTip1.SetToolTip(this.txtPSSuffix, "Suffix to be added to final PS MPEG files.");
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(11, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(52, 17);
			this.label2.TabIndex = 3;
			this.label2.Text = "Video ES:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtESVideoSuffix
			// 
			this.txtESVideoSuffix.Location = new System.Drawing.Point(63, 40);
			this.txtESVideoSuffix.Name = "txtESVideoSuffix";
			this.txtESVideoSuffix.Size = new System.Drawing.Size(85, 21);
			this.txtESVideoSuffix.TabIndex = 2;
			this.txtESVideoSuffix.Text = "_DVD.mpv";
			this.toolTip1.SetToolTip(this.txtESVideoSuffix, "Suffix to be added to final ES MPEG-Video files.");
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(52, 17);
			this.label1.TabIndex = 1;
			this.label1.Text = "Audio ES:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtESAudioSuffix
			// 
			this.txtESAudioSuffix.Location = new System.Drawing.Point(63, 16);
			this.txtESAudioSuffix.Name = "txtESAudioSuffix";
			this.txtESAudioSuffix.Size = new System.Drawing.Size(85, 21);
			this.txtESAudioSuffix.TabIndex = 0;
			this.txtESAudioSuffix.Text = "_DVD.mpa";
			this.toolTip1.SetToolTip(this.txtESAudioSuffix, "Suffix to be added to final ES MPEG-Audio files.");
			// 
			// tabLog
			// 
			this.tabLog.Controls.Add(this.groupBox1);
			this.tabLog.ImageIndex = 1;
			this.tabLog.Location = new System.Drawing.Point(2, 2);
			this.tabLog.Name = "tabLog";
			this.tabLog.Selected = false;
			this.tabLog.Size = new System.Drawing.Size(356, 285);
			this.tabLog.TabIndex = 3;
			this.tabLog.Title = "Log";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.txtMpgDetails);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(356, 285);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Log";
			// 
			// txtMpgDetails
			// 
			this.txtMpgDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtMpgDetails.Location = new System.Drawing.Point(3, 17);
			this.txtMpgDetails.Name = "txtMpgDetails";
			this.txtMpgDetails.ReadOnly = true;
			this.txtMpgDetails.Size = new System.Drawing.Size(350, 265);
			this.txtMpgDetails.TabIndex = 1;
			this.txtMpgDetails.Text = "";
			// 
			// btnStart
			// 
			this.btnStart.Location = new System.Drawing.Point(137, 344);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(87, 24);
			this.btnStart.TabIndex = 1;
			this.btnStart.Text = "Start";
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 375);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanelInput,
																						  this.statusBarPanelOutput});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(360, 16);
			this.statusBar1.TabIndex = 2;
			this.statusBar1.Text = "(S)VCD2DVDMPG";
			// 
			// statusBarPanelInput
			// 
			this.statusBarPanelInput.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.statusBarPanelInput.Text = "Input type:";
			this.statusBarPanelInput.Width = 67;
			// 
			// statusBarPanelOutput
			// 
			this.statusBarPanelOutput.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanelOutput.Text = "Output type:";
			this.statusBarPanelOutput.Width = 277;
			// 
			// oFolderBrowser
			// 
			this.oFolderBrowser.BrowseFlags = CP.Windows.Forms.BrowseFlags.BIF_BROWSEINCLUDEFILES;
			this.oFolderBrowser.Title = "Choose a directory";
			// 
			// menuControl1
			// 
			this.menuControl1.AnimateStyle = Crownwood.Magic.Menus.Animation.System;
			this.menuControl1.AnimateTime = 100;
			this.menuControl1.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.menuControl1.Direction = Crownwood.Magic.Common.Direction.Horizontal;
			this.menuControl1.Dock = System.Windows.Forms.DockStyle.Top;
			this.menuControl1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.menuControl1.HighlightTextColor = System.Drawing.SystemColors.MenuText;
			this.menuControl1.Location = new System.Drawing.Point(0, 0);
			this.menuControl1.MenuCommands.AddRange(new Crownwood.Magic.Menus.MenuCommand[] {
																								 this.menuCommandHelp,
																								 this.menuCommandDonate});
			this.menuControl1.Name = "menuControl1";
			this.menuControl1.Size = new System.Drawing.Size(360, 25);
			this.menuControl1.Style = Crownwood.Magic.Common.VisualStyle.IDE;
			this.menuControl1.TabIndex = 3;
			this.menuControl1.TabStop = false;
			this.menuControl1.Tag = "test";
			this.menuControl1.Text = "menuControl1";
			// 
			// menuCommandHelp
			// 
			this.menuCommandHelp.Description = "Help";
			this.menuCommandHelp.MenuCommands.AddRange(new Crownwood.Magic.Menus.MenuCommand[] {
																									this.menuCommandHelpReadMe,
																									this.menuCommandHelpAbout});
			this.menuCommandHelp.Text = "Help";
			// 
			// menuCommandHelpReadMe
			// 
			this.menuCommandHelpReadMe.Description = "MenuItem";
			this.menuCommandHelpReadMe.Text = "Read Me";
			this.menuCommandHelpReadMe.Click += new System.EventHandler(this.menuCommandHelpReadMe_Click);
			// 
			// menuCommandHelpAbout
			// 
			this.menuCommandHelpAbout.Description = "About";
			this.menuCommandHelpAbout.Text = "About";
			this.menuCommandHelpAbout.Click += new System.EventHandler(this.menuCommandHelpAbout_Click);
			// 
			// menuCommandDonate
			// 
			this.menuCommandDonate.Description = "Doante";
			this.menuCommandDonate.MenuCommands.AddRange(new Crownwood.Magic.Menus.MenuCommand[] {
																									  this.menuCommandDonation});
			this.menuCommandDonate.Text = "Donate";
			// 
			// menuCommandDonation
			// 
			this.menuCommandDonation.Description = "Make a donation";
			this.menuCommandDonation.Text = "Make a donation";
			this.menuCommandDonation.Click += new System.EventHandler(this.menuCommandDonation_Click);
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(0, 368);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(360, 8);
			this.progressBar1.TabIndex = 4;
			this.toolTip1.SetToolTip(this.progressBar1, "Header patching progress.");
			this.progressBar1.Visible = false;
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(360, 391);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.menuControl1);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.tabControlMain);
			this.Controls.Add(this.btnStart);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "(S)VCD2DVDMPG";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.tabControlMain.ResumeLayout(false);
			this.tabSettings.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.gbPatch.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.tabLog.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelInput)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelOutput)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Windows Forms and the shell folder dialog need a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			mainForm = new frmMain();
			// Load runs only inside Application.Run, so m_Args is already set when frmMain_Load
			// reads it.
			m_Args = args;
			Application.Run(mainForm);
		}

		private void SendLogMessage(string s)
		{
			// Queues the message and returns at once. Messages appear on the UI thread in the
			// order they were queued.
			mainForm.BeginInvoke(CallWriteLog, new object[] { s });
		}		
		private void ExecuteProcess()
		{
			// Reads an optional Version value from the registry and falls back to the product
			// version.
			SendLogMessage("Starting (S)VCD2DVDMPG: v" + regKey.GetValue("Version", Application.ProductVersion));
			DateTime StartTime = DateTime.Now;
			SendLogMessage("Begin time:  " + StartTime.ToLongTimeString());
			
			if ( Mode == ExecutionMode.Normal )
			{
				// The source stage fills baseFilenames2Process, and every later stage reads from
				// that list.
				if ( sourceType == SourceType.BIN )
					Bin2Mpg();
				else
					GetMpgFiles();
			
				Demux();
				ReSample();
			
				// Multiplexing happens only for PS output. ES output keeps separate video and
				// audio files.
				if ( outputType == OutputType.PS )
					Mux();
			
				PatchHeader();
			}
			else if ( Mode == ExecutionMode.RePatchVOBs )
			{
				// In re-patch mode the VOB paths keep their extension. PatchHeader opens them
				// unchanged, because it adds suffixes only in Normal mode.
				AbstractFile[] Files = GetFiles("*.vob");
				foreach ( AbstractFile f in Files)
				{
					// Skips names ending in 0.vob or ts.vob. For example, VTS_01_0.VOB and
					// VIDEO_TS.VOB are left alone, while VTS_01_1.VOB is patched.
					if ((!f.Name.ToLower().EndsWith("0.vob")) && (!f.Name.ToLower().EndsWith("ts.vob")))
					{
						baseFilenames2Process.Add(f.FullName);
					}
				}
				PatchHeader();
			}
			DateTime End = DateTime.Now;
			string diff = (End-StartTime).ToString();
			SendLogMessage("\n============ Complete ============");
			SendLogMessage("\n\n============ Duration: " + diff);
			
			// Cleared so the next run starts with an empty list, and only then are Settings and
			// Start given back.
			baseFilenames2Process.Clear();
			mainForm.BeginInvoke(CallEndRun);
		}
		private AbstractFile[] GetFiles(string filter)
		{
			// Runs on the worker and reads the directory text box directly. The search is not
			// recursive, and the filter is a wildcard such as "*.bin".
			DiskFolder oFolder = new DiskFolder(txtDirectory.Text);

			if (!oFolder.Exists)
			{
				MessageBox.Show("Directory does not exist: " + txtDirectory.Text, "(S)VCD2DVDMPG Status", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Abort raises ThreadAbortException on the worker and ends the whole run, so this
				// method never returns for a missing folder or with an empty array. Settings and
				// Start are given back first.
				mainForm.BeginInvoke(CallEndRun);
				Thread.CurrentThread.Abort();
			}
			
			AbstractFile[] files = oFolder.GetFiles(false, filter);

			if ( files.Length == 0 )
			{
				MessageBox.Show("No " + filter + " files in: " + this.txtDirectory.Text, "(S)VCD2DVDMPG Status", MessageBoxButtons.OK, MessageBoxIcon.Error);
				mainForm.BeginInvoke(CallEndRun);
				Thread.CurrentThread.Abort();
			}
			return files;
		}

		private string ReplaceExt(string filename, string regex, string ext)
		{
			return Regex.Replace(filename, regex, ext);
		}

		/// <summary>
		/// The pattern matches from the last dot to the end. For example, "C:\v\movie.bin" with
		/// ".xml" gives "C:\v\movie.xml", and with "" it gives "C:\v\movie". A name with no dot is
		/// returned unchanged.
		/// </summary>
		private string ReplaceExt(string filename, string ext)
		{
			return ReplaceExt(filename, @"\.[^\.]+$", ext);
		}
		
		private void GetMpgFiles()
		{
			AbstractFile[] files = GetFiles("*.mpg");
		
			foreach ( AbstractFile f in files )
			{
				// The source MPG is base + ".mpg", which is the name Demux passes to the
				// demultiplexer.
				baseFilenames2Process.Add( ReplaceExt(f.FullName,"") );
				SendLogMessage("\n--- File details:");
				mainForm.BeginInvoke(CallUpdateDetails, new object[] { new FileInfo(f.FullName) });
			}
		}

		
		
		/// <summary>
		/// Returns the 8.3 short form of a path so the tools receive names without spaces. If the
		/// file is missing it is first created empty, because GetShortPathName only resolves paths
		/// that exist; this is why output names are pre-created here.
		/// </summary>
		private string LFN2SFN(string lfn)
		{
			if ( ! File.Exists(lfn) )
			{
				using ( StreamWriter wrt = new StreamWriter(lfn) )
				{
					wrt.Write("");
				}
			}
			StringBuilder buffer = new StringBuilder(300);
			GetShortPathName(lfn, buffer, buffer.Capacity);
			return buffer.ToString();
		}
		
		private void Bin2Mpg()
		{
			// For each BIN image, runs the ripping tool and reads its XML to find the MPG tracks
			// it wrote. Each track is renamed after its image and added as a base path.
			SendLogMessage("\n******** Ripping SVCD images (step " + (++currentStep) + " of " + totalSteps + ")");
			
			AbstractFile[] Files = GetFiles("*.bin");
			
			foreach ( AbstractFile f in Files )
			{
				string xmlFilename = ReplaceExt(f.FullName,".xml");
				
				m_Process = new Process();
				
				m_Process.StartInfo.FileName =  AppDomain.CurrentDomain.BaseDirectory + "vcdxrip.exe";
				m_Process.StartInfo.WorkingDirectory = WorkingDirectory;
				m_Process.StartInfo.UseShellExecute = false;
				
				// The output XML name is relative, so it is written into WorkingDirectory next to
				// the image.
				m_Process.StartInfo.Arguments = "-p -b \"" + f.FullName + "\" -o \"" + ReplaceExt(f.Name,".xml") + "\"";
				
				m_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				
				if ( _DEBUG )
				{
					SendLogMessage("Using:");
					SendLogMessage("\"" + m_Process.StartInfo.FileName + "\" " + m_Process.StartInfo.Arguments + "\"");
				}
				m_Process.Start();
				m_Process.WaitForExit();
				
				DiskFile xmlFile = new DiskFile(xmlFilename);
				
				using (StreamReader rdr = new StreamReader(xmlFile.OpenRead()))
				{
					string buffer = rdr.ReadToEnd();
					rdr.Close();
			
					// Everything before the first <info> element, including any declaration and
					// the original root start tag, is replaced with a bare <videocd> start tag
					// before parsing.
					buffer = "<videocd>" + buffer.Substring(buffer.IndexOf("<info>"));
					XmlDocument dom = new XmlDocument();
					// With no resolver, external DTDs and entities are not fetched during LoadXml.
					dom.XmlResolver = null;
					dom.LoadXml(buffer);
			
					XmlNode root = dom.DocumentElement;
					XmlNodeList sequenceItems = root.SelectNodes("sequence-items/sequence-item");
			
					foreach (XmlNode sequenceItem in sequenceItems)
					{
						// <sequence-item src="avseq01.mpg" num="2" id="item0002">
						string src = sequenceItem.Attributes["src"].Value;
						
						AbstractFile fSrc = new DiskFolder(txtDirectory.Text).GetFile(src);
						// TrimStart removes any leading characters from the set a, v, s, e, q, not
						// a prefix. For example, with image movie.bin and src "avseq01.mpg", the
						// track becomes movie_01.mpg and the base path is movie_01.
						string newFilename = ReplaceExt(f.FullName,"_" + src.TrimStart("avseq".ToCharArray()));
						// An existing file with the target name is deleted first so the rename
						// does not collide with it.
						if ( File.Exists(newFilename))
							File.Delete(newFilename);
						fSrc.Name = newFilename.Substring(newFilename.LastIndexOf(@"\")+1);
						
						baseFilenames2Process.Add(ReplaceExt(fSrc.FullName,""));
						SendLogMessage("\n--- File details:");
						mainForm.BeginInvoke(CallUpdateDetails, new object[] { new FileInfo(newFilename) });
					}
				}
				
				if ( cbCleanUp.Checked )
				{
					xmlFile.Delete();
				}
			}
		}

		private void Demux()
		{
			// For each base path, splits base + ".mpg" into a video stream and base + "-0.mp2".
			// The video stream is renamed to base + ESVideoSuffix, and the audio is left for
			// ReSample.
			SendLogMessage("\n******** Demultipexing original mpg files (step " + (++currentStep) + " of " + totalSteps + ")");
			// m1v for VCD and m2v for SVCD.
			string VideoFilenameSuffix = "-0.m" + ((vcdType==VCDType.VCD)?"1":"2") + "v";
			foreach ( string filename in baseFilenames2Process )
			{
				// Earlier outputs are removed so a stale file is never renamed as if it were the
				// new result.
				if ( File.Exists(filename + VideoFilenameSuffix) )
					File.Delete(filename + VideoFilenameSuffix);
				
				if ( File.Exists(filename + "-0.mp2") )
					File.Delete(filename + "-0.mp2");
				
				m_Process = new Process();
				m_Process.StartInfo.FileName =  AppDomain.CurrentDomain.BaseDirectory + "mpgtx.exe";
				m_Process.StartInfo.WorkingDirectory = WorkingDirectory;
				m_Process.StartInfo.UseShellExecute = false;
				m_Process.StartInfo.Arguments = "-b \"" + filename + "\" -d \"" + filename + ".mpg\"";
				m_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

				if ( _DEBUG )
				{
					SendLogMessage("Using:");
					SendLogMessage("\"" + m_Process.StartInfo.FileName + "\" " + m_Process.StartInfo.Arguments + "\"");
				}
				m_Process.Start();
				m_Process.WaitForExit();
				
				DiskFile videoFile = new DiskFile(filename + VideoFilenameSuffix);
				// Replaces "-0.ext" with the suffix. For example, movie_01-0.m2v becomes
				// movie_01_DVD.mpv with the default suffix.
				string newFilename = ReplaceExt(videoFile.FullName, @"-0\.[^\.]+$", ESVideoSuffix);
				if ( File.Exists(newFilename))
					File.Delete(newFilename);
				videoFile.Name = newFilename.Substring(newFilename.LastIndexOf(@"\")+1);
				
				// Only ripped MPGs are intermediate files. MPG sources picked by the user are
				// kept.
				if ( cbCleanUp.Checked && sourceType == SourceType.BIN && File.Exists(filename + ".mpg") )
				{
					File.Delete(filename + ".mpg");
				}
			}
		}
		private void ReSample()
		{
			// Three tools run per file: the first decodes base-0.mp2 to base.wav, the second
			// resamples it to base48.wav at 48000 Hz, and the third encodes that to base +
			// ESAudioSuffix. Each intermediate is deleted once its successor exists.
			SendLogMessage("\n******** Resampling audio from 44.1 KHz to 48 KHz (step " + (++currentStep) + " of " + totalSteps + ")");

			foreach ( string filename in baseFilenames2Process )
			{
				// LFN2SFN also pre-creates the empty WAV output so its short name can be resolved.
				string wavFilename = LFN2SFN(filename+".wav");
				string mp2Filename = LFN2SFN(filename+"-0.mp2");
				
				m_Process = new Process();
				m_Process.StartInfo.FileName =  AppDomain.CurrentDomain.BaseDirectory + "maplay.exe";
				m_Process.StartInfo.UseShellExecute = false;
				m_Process.StartInfo.WorkingDirectory = WorkingDirectory;
				
				m_Process.StartInfo.Arguments = string.Format("-v -p \"{0}\" \"{1}\"",wavFilename,mp2Filename);

				m_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				if ( _DEBUG )
				{
					SendLogMessage("Using:");
					SendLogMessage(string.Format("\"{0}\" {1}",m_Process.StartInfo.FileName,m_Process.StartInfo.Arguments));
				}
				m_Process.Start();
				m_Process.WaitForExit();

				m_Process = new Process();
				m_Process.StartInfo.FileName =  AppDomain.CurrentDomain.BaseDirectory + "ssrc.exe";
				m_Process.StartInfo.UseShellExecute = false;
				m_Process.StartInfo.WorkingDirectory = WorkingDirectory;
				m_Process.StartInfo.Arguments = string.Format("--rate 48000 \"{0}\" \"{1}\"",(filename+".wav"),(filename+"48.wav"));
				m_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				if ( _DEBUG )
				{
					SendLogMessage("Using:");
					SendLogMessage(string.Format("\"{0}\" {1}",m_Process.StartInfo.FileName,m_Process.StartInfo.Arguments));
				}
				m_Process.Start();
				m_Process.WaitForExit();
				
				if ( _CLEANUP && File.Exists(filename+"-0.mp2") )
					File.Delete(filename+"-0.mp2");
				
				if ( _CLEANUP && File.Exists(filename+".wav") )
				{
					// The attributes are reset first so that a read-only flag cannot block the
					// delete.
					File.SetAttributes(filename+".wav", FileAttributes.Normal);
					File.Delete(filename+".wav");
				}
				
				string audioESFilename = LFN2SFN(filename+ESAudioSuffix);
				string wav48Filename = LFN2SFN(filename+"48.wav");
				
				m_Process = new Process();
				m_Process.StartInfo.FileName =  AppDomain.CurrentDomain.BaseDirectory + "mp2enc.exe";
				m_Process.StartInfo.UseShellExecute = false;
				m_Process.StartInfo.WorkingDirectory = WorkingDirectory;
				
				m_Process.StartInfo.Arguments = string.Format("-s48 -ms -b224 -p2 \"{0}\" \"{1}\"",wav48Filename,audioESFilename);
				
				m_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				if ( _DEBUG )
				{
					SendLogMessage("Using:");
					SendLogMessage(string.Format("\"{0}\" {1}",m_Process.StartInfo.FileName,m_Process.StartInfo.Arguments));
				}
				m_Process.Start();
				m_Process.WaitForExit();

				if ( _CLEANUP && File.Exists(filename+"48.wav") )
					File.Delete(filename+"48.wav");
			}
		}
		
		
		/// <summary>
		/// Searches forward from the current position in 1024-byte blocks for the MPEG sequence
		/// header start code 00 00 01 B3. It returns the absolute offset of the code's first byte,
		/// or -1 at end of stream. For example, a block read from 0 leaves the position at 1024,
		/// and a match at i = 10 returns 1024 - 1024 + 10 = 10.
		/// </summary>
		private long LocateHeader(Stream s)
		{
			byte[] seq = new byte[1024];

			while (s.Position < s.Length)
			{
				int read = s.Read(seq, 0, seq.Length);
				if (read > 3)
				{
					for (int i = 0; i < read - 4; i++)
					{
						if (seq[i] == 0 && 
							seq[i + 1] == 0 && 
							seq[i + 2] == 1 && 
							seq[i + 3] == 0xb3)
						{
							return s.Position - read + i;
						}
					}
				}
				// Step back 4 bytes so a start code split across two blocks is found in the next.
				if (s.Position < s.Length)
					s.Position -= 4;
			}
			
			return -1;
		}
		private void PatchHeader()
		{
			// Patching is skipped entirely for VCD sources and when None is chosen.
			if ( vcdType == VCDType.VCD )
				return;

			if ( rbPatchNone.Checked )
				return;
			
			SendLogMessage("\n******** Patching video stream sequence headers (step " + (++currentStep) + " of " + totalSteps + ")");
			
			foreach ( string filename in baseFilenames2Process )
			{
				string _filename = filename;

				// In Normal mode the file to patch is the final output: base + PSSuffix when
				// multiplexed, otherwise base + ESVideoSuffix.
				if ( Mode == ExecutionMode.Normal )
				{
					if (rbPSBIN.Checked || rbPSMPG.Checked )
					{
						_filename += PSSuffix;
					}
					else if ( rbESBIN.Checked || rbESMPG.Checked ) 
					{
						_filename += ESVideoSuffix;
					}
				}
				
				int NoOfFixedHeaders = 0;
				
				Stream s = new FileStream(_filename, FileMode.Open);
				
				if ( rbPatch1stHeader.Checked )
				{
					// Only the first header found from the start of the file is patched, at header
					// offset + 4.
					long HeaderOffset = LocateHeader(s);
					s.Seek(HeaderOffset+4, SeekOrigin.Begin);
					s.WriteByte((byte)HozRes);
					NoOfFixedHeaders++;
				}
				else if ( rbPatchWholeFile.Checked )
				{
					mainForm.BeginInvoke(CallUpdateProgress, new object[] { 0, (int)s.Length });
					
					// Scans in 64 KiB blocks. Matches are found in the buffered copy, and each one
					// seeks back to write a single byte at readStart + i + 4.
					byte[] buf = new byte[65536];
					BinaryReader rd = new BinaryReader(s);
					BinaryWriter wr = new BinaryWriter(s);
					
					while ((s.Position < (s.Length-4)) )
					{
						long readStart = s.Position;
						int read = rd.Read(buf, 0, buf.Length);
						
						long readEnd = s.Position;
						if (read > 4)
						{
							for (int i = 0; i < read - 4; i++)
							{
								if (buf[i] == 0 && 
									buf[i + 1] == 0 && 
									buf[i + 2] == 1 && 
									buf[i + 3] == 0xb3)
								{
									s.Seek(readStart + i + 4, SeekOrigin.Begin);
									wr.Write((byte)HozRes);
									NoOfFixedHeaders++;
									                     
									// Each write reports progress to the UI using the current
									// position as a fraction of the file length.
									mainForm.BeginInvoke(CallUpdateProgress, new object[] { (int)s.Position, (int)s.Length });
								}
							}
						}
						// Steps back 4 bytes from the end of the block so a start code split
						// across two blocks is seen by the next read. This also undoes any
						// position changes made by the writes.
						s.Position = readEnd-4;
					}
				}
				s.Close();

				SendLogMessage("\n--- File details:");
				// After patching, the file details are shown again so the changed header can be
				// checked in the log.
				mainForm.BeginInvoke(CallUpdateDetails, new object[] { new FileInfo(_filename) });

				SendLogMessage("\n\t--- Patched " + NoOfFixedHeaders + " headers");
			}
			
		}
		
		private void Mux()
		{
			// For each base path, combines base + ESVideoSuffix and base + ESAudioSuffix into base
			// + PSSuffix. The ES inputs are deleted afterwards if cleanup is checked.
			SendLogMessage("\n******** Multipexing elementry streams (step " + (++currentStep) + " of " + totalSteps + ")");
			
			foreach ( string filename in baseFilenames2Process )
			{
				m_Process = new Process();
				m_Process.StartInfo.FileName =  AppDomain.CurrentDomain.BaseDirectory + "mplex.exe";
				m_Process.StartInfo.WorkingDirectory = WorkingDirectory;
				m_Process.StartInfo.UseShellExecute = false;
				m_Process.StartInfo.Arguments = "-f 8 -o \"" + filename + 
					PSSuffix + "\" \"" + filename + 
					ESVideoSuffix + "\" \"" + filename + 
					ESAudioSuffix + "\"";
				m_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				if ( _DEBUG )
				{
					SendLogMessage("Using:");
					SendLogMessage("\"" + m_Process.StartInfo.FileName + "\" " + m_Process.StartInfo.Arguments + "\"");
				}

				m_Process.Start();
				m_Process.WaitForExit();
				
				if ( cbCleanUp.Checked )
				{
					if ( File.Exists(filename + ESVideoSuffix ))
						File.Delete(filename + ESVideoSuffix);
					if ( File.Exists(filename + ESAudioSuffix ))
						File.Delete(filename + ESAudioSuffix);
				}
			}
		}
		
		private static void WriteLog(string s)
		{
			// Runs on the UI thread. Focusing the box and scrolling to the caret keeps the newest
			// line in view.
			mainForm.txtMpgDetails.AppendText(s + "\r\n");
			mainForm.txtMpgDetails.Focus();
			mainForm.txtMpgDetails.ScrollToCaret();
		}
		
		/// <summary>
		/// Runs on the UI thread through BeginInvoke, which owns the progress bar.
		/// </summary>
		private static void UpdateProgress(int position, int length)
		{
			mainForm.progressBar1.Maximum = length;
			mainForm.progressBar1.Value = position;
			mainForm.progressBar1.Visible = true;
		}
		
		/// <summary>
		/// Runs on the UI thread through BeginInvoke when a run ends or stops, so the settings can
		/// be changed and Start clicked again.
		/// </summary>
		private static void EndRun()
		{
			mainForm.tabSettings.Enabled = true;
			mainForm.btnStart.Enabled = true;
		}
		
		/// <summary>
		/// Runs on the UI thread through BeginInvoke and waits for the info tool to finish, so the
		/// window stops responding while it runs. Standard output is appended to the log, or
		/// standard error if standard output is empty.
		/// </summary>
		private static void UpdateDetails(FileInfo mpgFile)
		{
			Process Details = new Process();
			
			Details.StartInfo.FileName =  AppDomain.CurrentDomain.BaseDirectory + "mpgtx.exe";
			
			Details.StartInfo.RedirectStandardOutput = true;
			Details.StartInfo.RedirectStandardError = true;
			Details.StartInfo.UseShellExecute = false;
			Details.StartInfo.Arguments = "-i \"" + mpgFile.FullName + "\"";
			Details.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			Details.Start();
			Details.WaitForExit();
			string output = Details.StandardOutput.ReadToEnd();
			if ( output.Length == 0 )
				output = Details.StandardError.ReadToEnd();
			
				mainForm.txtMpgDetails.Text += output;
		}

		private void btnStart_Click(object sender, System.EventArgs e)
		{
			// Rejects an empty or missing directory before anything is disabled, so the form stays
			// usable.
			if ( txtDirectory.Text.Length == 0 || !Directory.Exists(txtDirectory.Text) )
			{
				MessageBox.Show("Directory does not exist: " + txtDirectory.Text, "(S)VCD2DVDMPG Status", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			WorkingDirectory = this.txtDirectory.Text;
			
			tabSettings.Enabled = false;
			btnStart.Enabled = false;
			tabControlMain.SelectedTab = tabLog;
			// Resets the run state. The step counter restarts at 0, and each stage pre-increments
			// it, so the first message reads step 1.
			baseFilenames2Process.Clear();
			currentStep=0;
			
			ESAudioSuffix = txtESAudioSuffix.Text;
			ESVideoSuffix = txtESVideoSuffix.Text;
			PSSuffix = txtPSSuffix.Text;
			
                   
			// Maps the checked resolution button to the byte that PatchHeader writes.
			if ( rbHozRes352.Checked )
			{
				HozRes = 22;
			}
			else if ( rbHozRes480.Checked )
			{
				HozRes = 30;
			}
			else if ( rbHozRes720.Checked )
			{
				HozRes = 45;
			}
			
			TExecProcess = new Thread(new ThreadStart(ExecuteProcess));
			TExecProcess.Name = "Process execution thread";
			// As a background thread, the worker does not keep the process alive once the form
			// closes.
			TExecProcess.IsBackground = true;
			TExecProcess.Start();  
		}

		private void btnAddDirectory_Click(object sender, System.EventArgs e)
		{
			oFolderBrowser.ShowDialog();
			// The text box changes only when the dialog returns a non-empty path.
			if ( oFolderBrowser.FolderPath.Length > 0 )
				this.txtDirectory.Text = oFolderBrowser.FolderPath;
		}

		/// <summary>
		/// Each In/Out handler acts only when its own button becomes checked, but always refreshes
		/// the status bar. BIN to PS has 5 steps: rip, demux, resample, mux and patch.
		/// </summary>
		private void rbPSBIN_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rbPSBIN.Checked )
			{
				totalSteps = 5;
				sourceType = SourceType.BIN;
				outputType = OutputType.PS;
			}
			StatusBarUpdate();
		}

		private void rbPSMPG_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rbPSMPG.Checked )
			{
				// MPG to PS skips ripping: demux, resample, mux and patch make 4 steps.
				totalSteps = 4;
				sourceType = SourceType.MPG;
				outputType = OutputType.PS;
			}
			StatusBarUpdate();
		}

		private void rbESMPG_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rbESMPG.Checked )
			{
				// MPG to ES has no rip or mux stage: demux, resample and patch make 3 steps.
				totalSteps = 3;
				sourceType = SourceType.MPG;
				outputType = OutputType.ES;
			}

			StatusBarUpdate();
		}

		private void rbESBIN_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rbESBIN.Checked )
			{
				// BIN to ES skips muxing: rip, demux, resample and patch make 4 steps.
				totalSteps = 4;
				sourceType = SourceType.BIN;
				outputType = OutputType.ES;
			}
			StatusBarUpdate();
		}

		private void btnSaveSettings_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("Not implemented in this release.", "(S)VCD2DVDMPG Status", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void menuCommandHelpReadMe_Click(object sender, System.EventArgs e)
		{
			// Opens the bundled help page from the application folder through the shell.
			Process.Start( "file://" + AppDomain.CurrentDomain.BaseDirectory + "docs/PostInstall.htm");
		}
		
		private void StatusBarUpdate()
		{
			// For example, ES output from a BIN SVCD source shows "OUT:ES MPEG-2, 48 KHz
			// MPEG-Audio" and "IN: BIN(SVCD)".
			string Output = "OUT:" 
							+ ((outputType==OutputType.ES)?("ES MPEG-"+((vcdType==VCDType.VCD)?"1":"2")+", 48 KHz MPEG-Audio"):("PS MPEG-"+((vcdType==VCDType.VCD)?"1":"2")+", 48 KHz MPEG-Audio"));
			string Input = "IN: "
							+ ((sourceType==SourceType.BIN)?("BIN("):("MPG ("))
							+ ((vcdType==VCDType.VCD)?("VCD)"):("SVCD)"));

			statusBarPanelInput.Text = Input;
			statusBarPanelOutput.Text = Output;
		}

		private void menuCommandHelpAbout_Click(object sender, System.EventArgs e)
		{
			About oAbout = new About();
			// Shown modally and owned by the main form.
			oAbout.ShowDialog(frmMain.mainForm);
		}

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// A missing value counts as the first run. The About box is then shown once, and false
			// is stored.
			bool first = System.Convert.ToBoolean(regKey.GetValue("FirstTime", true));
			this.Text = this.Text + ": v" + Application.ProductVersion;
			
			if ( m_Args.Length > 0 )
			{
				txtDirectory.Text = m_Args[0];
			}
			
			// Enum fields start at their first members (BIN, ES, SVCD), which match the designer
			// defaults. The status bar is therefore correct before these assignments, and
			// totalSteps' initial 4 matches BIN to ES.
			StatusBarUpdate();
			Mode = ExecutionMode.Normal;
			vcdType = VCDType.SVCD;
			
			if ( first )
			{
				regKey.SetValue("FirstTime", false);
				menuCommandHelpAbout_Click(null,null);
			}
		}

		private void rbHozRes480_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( rbHozRes480.Checked )
			{
				MessageBox.Show("If this option is chosen when execution starts then it is assumed that you *ONLY* want to repatch *.vob files to 480.\n\n(no menu vobs will be touched)", "(S)VCD2DVDMPG Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
				// Choosing 480 switches to VOB re-patching only. When 480 is cleared, the else
				// branch sets Normal again, with the step count of the In/Out choice.
				Mode = ExecutionMode.RePatchVOBs;
				totalSteps = 1;
			}
			else
			{
				Mode = ExecutionMode.Normal;
				// All four handlers are called, but only the one whose button is checked changes
				// state. That restores its step count.
				rbPSBIN_CheckedChanged(null, null);
				rbPSMPG_CheckedChanged(null, null);
				rbESMPG_CheckedChanged(null, null);
				rbESBIN_CheckedChanged(null, null);
			}
		}

		private void rbTypeSVCD_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( rbTypeSVCD.Checked )
				vcdType = VCDType.SVCD;
			StatusBarUpdate();
		}

		private void rbTypeVCD_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( rbTypeVCD.Checked )
				vcdType = VCDType.VCD;
			StatusBarUpdate();
		}

		private void menuCommandDonation_Click(object sender, System.EventArgs e)
		{
			// Opens the donation page in the default browser through the shell.
			Process.Start("https://www.paypal.com/xclick/business=donate%40vendor.example&no_shipping=1&return=http%3A//www.vendor.example%3FDonation%3DThankYou&cancel_return=http%3A//www.vendor.example%3FDonation%3DCancel&cn=SVCD2DVDMPG+Comments....&tax=0&currency_code=GBP");
		}

		private void rbPatchNone_CheckedChanged(object sender, System.EventArgs e)
		{
			// With None, the resolution choice has no effect, so those buttons are disabled. The
			// patch step is removed from the count on check and added back when None is cleared.
			if ( rbPatchNone.Checked )
			{
				rbHozRes352.Enabled = false;
				rbHozRes480.Enabled = false;
				rbHozRes720.Enabled = false;
				totalSteps--;
			}
			else
				totalSteps++;
		}

		private void rbPatchWholeFile_CheckedChanged(object sender, System.EventArgs e)
		{
			// Either patch mode uses a resolution, so the three buttons are enabled again.
			if ( rbPatchWholeFile.Checked )
			{
				rbHozRes352.Enabled = true;
				rbHozRes480.Enabled = true;
				rbHozRes720.Enabled = true;
			}
		}

		private void rbPatch1stHeader_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( rbPatch1stHeader.Checked )
			{
				rbHozRes352.Enabled = true;
				rbHozRes480.Enabled = true;
				rbHozRes720.Enabled = true;
			}
		}
		
	}
}
