using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using _S_VCD2DVDMPG;

namespace SVCD2DVDMPG.Tests
{
	/// <summary>
	/// Starts the program through frmMain.Main in an application domain of its own, whose base
	/// directory ends in a separator as the program's does, so it finds the helper programs beside
	/// it, and with the program's own config file. Dispose closes the window and unloads the domain.
	/// </summary>
	public class ProgramRun : IDisposable
	{
		private AppDomain domain;
		public readonly Driver Driver;

		/// <summary>
		/// firstTime is written to the FirstTime registry value before the start; null leaves it.
		/// </summary>
		public ProgramRun(object firstTime, params string[] args)
		{
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = Path.GetDirectoryName(typeof(Driver).Assembly.Location) + "/";
			setup.ConfigurationFile = setup.ApplicationBase + "SVCD2DVDMPG.exe.config";
			domain = AppDomain.CreateDomain("SVCD2DVDMPG", null, setup);
			Driver = (Driver)domain.CreateInstanceAndUnwrap(typeof(Driver).Assembly.FullName, typeof(Driver).FullName);
			Driver.Start(firstTime, args);
		}

		public void Dispose()
		{
			Driver.Close();
			AppDomain.Unload(domain);
		}
	}

	/// <summary>
	/// Lives in the program's domain and reaches frmMain's controls on its UI thread.
	/// </summary>
	public class Driver : MarshalByRefObject
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		private Thread ui;
		private Form main;
		private string failure;

		public void Start(object firstTime, string[] args)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Talnenex\SVCD2DVDMPG");
			if (firstTime != null)
				key.SetValue("FirstTime", firstTime);
			key.Flush();
			ui = new Thread(delegate()
			{
				try
				{
					typeof(frmMain).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
				}
				catch (Exception e)
				{
					failure = e.ToString();
				}
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			WaitFor(delegate { main = (Form)typeof(frmMain).GetField("mainForm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); return main != null && main.Text.Contains(": v"); }, 30);
			// frmMain_Load has begun, as the version in the title shows: this runs once it has
			// ended, or stands in the About box it opened.
			main.Invoke(new MethodInvoker(delegate { }));
		}

		/// <summary>
		/// True once the main window shows with no dialog open.
		/// </summary>
		public bool MainWindowOnly()
		{
			return (bool)main.Invoke(new Func<object>(delegate { return Application.OpenForms.Count == 1 && main.Visible; }));
		}

		public object Get(string control, string property)
		{
			return main.Invoke(new Func<object>(delegate { return Property(control, property).GetValue(Field(control), null); }));
		}

		/// <summary>
		/// Returns once the change has run, or stands in a dialog it opened.
		/// </summary>
		public void Set(string control, string property, object value)
		{
			main.BeginInvoke(new MethodInvoker(delegate { Property(control, property).SetValue(Field(control), value, null); }));
			main.Invoke(new MethodInvoker(delegate { }));
		}

		/// <summary>
		/// As under a debugger: from now on, a control reached from another thread than its own
		/// throws.
		/// </summary>
		public void CheckCrossThreadCalls()
		{
			Control.CheckForIllegalCrossThreadCalls = true;
		}

		/// <summary>
		/// Waits until the control's property holds the value.
		/// </summary>
		public void WaitFor(string control, string property, object value)
		{
			WaitFor(delegate { return value.Equals(Get(control, property)); }, 30);
		}

		public void Click(string control)
		{
			main.BeginInvoke(new MethodInvoker(delegate { Field(control).GetType().GetMethod("PerformClick").Invoke(Field(control), null); }));
			main.Invoke(new MethodInvoker(delegate { }));
		}

		/// <summary>
		/// Waits for a dialog, closes it and returns its title and message.
		/// </summary>
		public string CloseDialog()
		{
			Form dialog = null;
			WaitFor(delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f != main)
						dialog = f;
				return dialog != null;
			}, 30);
			FieldInfo message = dialog.GetType().GetField("msgbox_text", Private);
			string text = dialog.Text + ": " + (message == null ? "" : message.GetValue(dialog));
			dialog.BeginInvoke(new MethodInvoker(dialog.Close));
			WaitFor(delegate { return dialog.IsDisposed || !dialog.Visible; }, 30);
			return text;
		}

		/// <summary>
		/// Waits until the Log holds the text, and returns the Log.
		/// </summary>
		public string WaitForLog(string text)
		{
			WaitFor(delegate { return ((string)Get("txtMpgDetails", "Text")).Contains(text); }, 300);
			return (string)Get("txtMpgDetails", "Text");
		}

		public void Close()
		{
			main.BeginInvoke(new MethodInvoker(main.Close));
			ui.Join(30000);
		}

		private object Field(string name)
		{
			return typeof(frmMain).GetField(name, Private).GetValue(main);
		}

		private PropertyInfo Property(string control, string property)
		{
			return Field(control).GetType().GetProperty(property);
		}

		private void WaitFor(Func<bool> done, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done())
			{
				if (failure != null)
					throw new Exception(failure);
				if (DateTime.Now > end)
					throw new TimeoutException();
				Thread.Sleep(100);
			}
		}
	}
}
