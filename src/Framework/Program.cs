/*
 * Holds the startup settings of a Windows Forms application and runs its user interface. The
 * constructor sets defaults and reads up to three positional command-line arguments, and Init can
 * then overwrite the window and startup settings. MainLoop builds the main form by reflection from
 * MainFormType, loads either the startup setup or the default options preset, shows or hides the
 * form and runs the message loop. ThreadedMainLoop runs MainLoop on its own thread and returns the
 * form once MainLoop has assigned it. Derived classes fill Presets through the protected AddPreset
 * helpers.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Management;
using LORREVEX.Tools;
using LORREVEX.RunTime;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Interface;

namespace LORREVEX.Framework
{
	public class Program
	{
		/// <summary>
		/// The reference is readonly but the list is not; entries are appended in call order by the
		/// protected helpers below.
		/// </summary>
		public readonly List<ProgramPresets> Presets = new List<ProgramPresets>();
		
		public string DataPath;
                
		public bool ShowInTaskBar;
		public bool HideOnExit;
		public bool HideAllowed;
		public bool ShowSplashScreen;
		public bool CanClose;
		public bool ToolWindow;
		public bool HideOnStartup;
		public bool TopMost;
		public bool ShowNotifyIcon;

		public string[] Args;
		
		public MainForm MainForm;
		public Type MainFormType;
		public Type OptionsType;
		public Type OptionsDialogType;
		public Type ScriptType;
		public Type InterfaceType;
		
		public string StartUpSetup;
		public bool KeepWindowPositions;
		public string Instance;
		public bool TestManagerPresent;
		public string LicenseProgramName;
		
		/// <summary>
		/// Static, so one value is shared by every Program instance in the process.
		/// </summary>
		public static bool HardwareGenerallyDisabled;
		
		public bool IsEmbeddedTool;

		public Bitmap InterfaceHelp;
        public Byte[] Help;
        public Byte[] PdfHelp;
        public Byte[] GeneralHelp;
        public Byte[] ChangeLog;
        
		public bool IsStarted;
		
		public int DemoTimeout;
		public int ShortTimeTimeout;
		
			
		public string CompanyLinkText;
		public string EmailLinkText;
		public string CompanyLink;
		public string EmailLink;

		public string SecondCompanyLinkText;
		public string SecondEmailLinkText;
		public string SecondCompanyLink;
		public string SecondEmailLink;
		
		public string ProgramTestVersionDescription;
		
		public Image AboutLogo;
		public Image ProductLogo;
		
		public bool ProgramTestVersion;
		
		public bool ShowMessageBoxForErrorOrCriticalWarning;
		
		public bool FrameworkTestVersion;
		
		public bool NoConfirm;
		
		public bool HardwareActive;
		
		public string HostSystem;
		
		public bool LabViewSupport;
		public bool CurveAnalysisSupport;
		public bool StatusLightSupport;
		public bool LogicDesignerSupport;
		public bool UserSettingsSupport;
		public bool ToolsSupport;
		public bool VisuSupport;
		public bool RemotingSupport;
		public bool ReportDataSupport;
		public bool ClockSupport;
		public bool ExternalSetupFilesSupport;
		public bool ShowVariablesForm;
		public bool ToolbarSupport;
		public bool MenuActionSupport;
		
		public bool ShowScriptMenu;
		public bool ShowSetupMenu;
		public bool ShowLoggerSettings;
		public bool ShowResetReinit;
		public bool ShowOnError;
		public bool ShowOnCriticalWarning;
		public bool ShowEventsMenu;
		public bool ShowProjectMenu;

		/// <summary>
		/// Passing null skips argument parsing, so Instance and StartUpSetup stay empty and
		/// NoConfirm stays false.
		/// </summary>
		public Program() : this(null)
		{
		}

		public Program(string[] args)
		{
           	Args = args;

			ShowLoggerSettings = true;
			ShowProjectMenu = true;
			ShowEventsMenu = true;
			ShowScriptMenu = true;
			ShowSetupMenu = true;
			ShowResetReinit = true;
			ToolbarSupport = false;
			ShowVariablesForm = true;
			ExternalSetupFilesSupport = false;
			ClockSupport = false;
			ReportDataSupport = false;
			RemotingSupport = true;
			VisuSupport = true;
			ToolsSupport = true;
			UserSettingsSupport = true;
			LogicDesignerSupport = false;
			StatusLightSupport = true;
			CurveAnalysisSupport = false;
			LabViewSupport = true;
			HostSystem = "host system";
			HardwareActive = true;
			// GetExecutingAssembly returns the assembly containing this class, so the default is
			// the folder of this framework assembly and not necessarily that of the started
			// executable.
			DataPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			AboutLogo = FrameworkRessources.LORREVEXCompanyLogo;
			ProductLogo = FrameworkRessources.Hintergrund;
	
			EmailLink = "mailto:info@vendor.example";
			CompanyLink = "http://www.vendor.example";
			EmailLinkText = "info@vendor.example";
			CompanyLinkText = "www.vendor.example";
			
			// 1000 * 60 * 60 * 24 = 86,400,000 ms, which is 24 hours; the demo timeout below is
			// 1000 * 60 * 30 = 1,800,000 ms, which is 30 minutes.
			ShortTimeTimeout = 1000 * 60 * 60 * 24;
			DemoTimeout = 1000 * 60 * 30;


			LicenseProgramName = string.Empty;			
			
			Instance = string.Empty;

			// MainLoop looks for a constructor taking a single Program on MainFormType, so a
			// replacement type needs one; otherwise GetConstructor returns null and the outer
			// catch in MainLoop receives the resulting exception.
			InterfaceType = typeof(LORREVEX.Framework.Interface.Interface);
			ScriptType = typeof(Script);
			OptionsDialogType = typeof(OptionsDialog);
			OptionsType = typeof (OptionsData);
			MainFormType = typeof (MainForm);
		
			NoConfirm = false;
			ProgramTestVersionDescription = string.Empty;
			
			StartUpSetup = string.Empty;
			// Arguments are positional: first the instance, then the setup path, then a flag. "
			// -noconfirm " counts as -NOCONFIRM because it is trimmed and upper-cased. Further
			// arguments are ignored.
			if (args != null)
			{
				if (args.Length >= 1) Instance = args[0];
				if (args.Length >= 2) StartUpSetup = args[1];
				if (args.Length >= 3) NoConfirm = args[2].Trim().ToUpper() == "-NOCONFIRM";
			}
			
			ToolWindow = false;
			CanClose = true;
			ShowSplashScreen = true;
			HideOnExit = false;
			ShowInTaskBar = true;
			HideOnStartup = false;
			HideAllowed = true;
			IsEmbeddedTool = false;
			InterfaceHelp = null;
			Help = null;
			PdfHelp = null;
			GeneralHelp = RunTimeResource.GeneralHelp;
			TopMost = false;
			ShowMessageBoxForErrorOrCriticalWarning = false;
			FrameworkTestVersion = false;

		}

		/// <summary>
		/// Overwrites the values the constructor took from the arguments, including Instance and
		/// StartUpSetup, so it only takes effect if called before MainLoop. HardwareActive is
		/// stored inverted from hardwareDisabled.
		/// </summary>
		public void Init(bool canClose, 
		                 bool hideOnExit, 
		                 bool showInTaskBar, 
		                 bool toolWindow, 
		                 bool hideOnStartup, 
		                 bool showSplashScreen, 
		                 string setup, 
		                 string instance, 
		                 bool keepWindowPositions, 
		                 bool topMost,
		                 bool testManagerPresent,
		                 bool hardwareDisabled,
		                 string hostSystem,
		                 string sres2,
		                 string sres3)
		{                 
			CanClose = canClose;
			HideOnExit = hideOnExit;
			ShowInTaskBar = showInTaskBar;
			ToolWindow = toolWindow;
			ShowSplashScreen = showSplashScreen;
			HideOnStartup = hideOnStartup;
			StartUpSetup = setup;
			Instance = instance;
			TopMost = topMost;
			KeepWindowPositions = keepWindowPositions;
			TestManagerPresent = testManagerPresent;
			HardwareActive = !hardwareDisabled;
			HostSystem = hostSystem;
		}

		/// <summary>
		/// Starts MainLoop on its own STA thread, as Windows Forms requires, and blocks until that
		/// thread has assigned MainForm, or throws once the thread has ended without one. The thread
		/// is a background thread, so it does not keep the process alive on its own.
		/// </summary>
		public MainForm ThreadedMainLoop()
		{
			Thread trd = new Thread(new ThreadStart(this.MainLoop));
			trd.IsBackground = true;
			trd.SetApartmentState(ApartmentState.STA);
			trd.Start();
			
			// Polls every 10 ms. The loop also ends when MainLoop has left through its catch
			// without assigning the form. If MainForm is still set from an earlier call, the
			// method returns at once.
			while (MainForm == null && trd.IsAlive)
			{
				Thread.Sleep(10);
			}
			if (MainForm == null) throw new ApplicationException("The main form could not be started");
			return MainForm;
		}


		public void MainLoop () 
		{
			try
			{
				// Added each time MainLoop runs, so repeated runs in one process register the
				// handler more than once.
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainUnhandledException);

				Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
				
                // A failed registration is ignored so the form still starts; the finally block
                // undoes it in the same way.
                try { MessageBoxManager.Register(); }
                catch { }

                // Both calls must come before any window is created;
                // SetCompatibleTextRenderingDefault throws once a window exists.
                Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				MainForm mainForm = (MainForm)MainFormType.GetConstructor(new Type[] { typeof (Program) }).Invoke(new object[] { this });

				// A null path or one like "   .xml", whose name is blank after trimming, clears
				// StartUpSetup, so the default options preset is loaded instead.
				string setupName = Path.GetFileNameWithoutExtension(StartUpSetup);
                if (setupName == null || setupName.Trim() == string.Empty)
                {
                    StartUpSetup = string.Empty;
                }

				if (StartUpSetup != string.Empty)
				{
					try
					{
						// Saved window positions are restored only when KeepWindowPositions is set
						// and the setup loaded without an exception.
						mainForm.LoadPresetFromFile(StartUpSetup, true);

						if (KeepWindowPositions)
						{
							mainForm.LoadDefaultDockContentFromFile();
						}
					}
					catch (Exception ex)
					{
						// Falls back to the built-in resource preset, logs the error, disables the
						// interface with that exception and shows the form. The else branch
						// handles failure in the same way.
						mainForm.LoadDefaultRessourcePreset();
						mainForm.LogException(ex);
						mainForm.DisableInterface(ex);
						mainForm.ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);
						mainForm.Show();
						mainForm.Activate();
					}
				}
				else
				{
                    try
                    {
						mainForm.LoadDefaultOptionsPreset();
                    }
                    catch(Exception ex)
                    {
						mainForm.LoadDefaultRessourcePreset();
						mainForm.LogException(ex);
						mainForm.DisableInterface(ex);
						mainForm.ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);
						mainForm.Show();
						mainForm.Activate();
                    }
                }
				
				// Set only after preset loading, even on the failure path, because
				// ThreadedMainLoop waits on this field.
				MainForm = mainForm;
				
				if (HideOnStartup)
				{
					mainForm.Hide();
					mainForm.HideAllFlotingWindows();
					// The constructor leaves ShowNotifyIcon false, so a hidden start has no tray
					// icon unless a caller sets it.
					if (ShowNotifyIcon)
					{
						mainForm.ShowNotifyIcon();
					}
				}
				else
				{
					// Calling Show on a disposed form would throw ObjectDisposedException.
					if (!mainForm.IsDisposed)
					{
						mainForm.Show();
					}
				}
				
				// Application.Run without a form keeps the loop running until Exit or ExitThread
				// is called; closing the main form alone does not end it. RemotingProgram refers
				// to this instance only while the loop runs.
				RemotingProgram.Program = this;
				Application.Run();
				RemotingProgram.Program = null;


			}
			catch (Exception ex)
			{
				// Any exception that leaves startup or the loop is shown in a dialog, and then
				// this thread's message loop is ended.
				UnhandledExceptions unhandledExceptions = new UnhandledExceptions(ex);
				unhandledExceptions.ShowDialog();
				Application.ExitThread();
			}
			finally
			{
                try { MessageBoxManager.Unregister(); }
                catch { }
            }
		}
		
		#region Events
		static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// Raised for unhandled exceptions on any thread of the domain; ExitThread ends the
			// message loop of the thread that raised it.
			UnhandledExceptions unhandledExceptions = new UnhandledExceptions((Exception)e.ExceptionObject);
			unhandledExceptions.ShowDialog();
			Application.ExitThread();
		}
		#endregion
		
		protected void AddPreset(string name, string content)
		{
			// An empty root places the entry at the top level; the overload below files it under
			// the given root instead.
			ProgramPresets programPreset = new ProgramPresets(string.Empty, name, content);
			Presets.Add(programPreset);
		}

		protected void AddPreset(string name, string content, string root)
		{
			ProgramPresets programPreset = new ProgramPresets(root, name, content);
			Presets.Add(programPreset);
		}

		protected void AddPresetRoot(string childRoot, string root)
		{
			// An entry with empty content named after childRoot, under which later presets can be
			// filed by passing that name as their root.
			ProgramPresets programPreset = new ProgramPresets(root, childRoot, string.Empty);
			Presets.Add(programPreset);
		}

		protected void AddPresetSpace()
		{
			// The name "-" with empty content is added as a spacer entry; the overload below
			// places it under a root.
			ProgramPresets programPreset = new ProgramPresets(string.Empty, "-", string.Empty);
			Presets.Add(programPreset);
		}

		protected void AddPresetSpace(string root)
		{
			ProgramPresets programPreset = new ProgramPresets(root, "-", string.Empty);
			Presets.Add(programPreset);
		}
	}	
}
