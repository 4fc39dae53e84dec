/*
 * Entry point for a single-instance Windows Forms application. Main hooks global exception and
 * exit handlers, starts logging and picks a run mode from the command line. A lone argument that
 * is not "--setup" goes to the OIDC callback handler and the process ends; otherwise Run
 * continues. Run refuses a second instance, then loads the APIs, builds the Windsor container and
 * loads organisation settings. RunApplication then hosts an OWIN listener alongside the ShellForm
 * message loop. The container sits in a static property so later steps can resolve from it, and it
 * is disposed only after the SQL instance has been stopped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Authentication;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using PridaDex.Dialogs.Main;
using log4net;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Silhouette.Api;
using Silhouette.Api.ColorCorrection;
using Silhouette.Api.Infrastructure;
using Silhouette.Common.EventAggregation;
using Silhouette.Common.Util;
using Silhouette.Connect.Authentication;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure;
using Silhouette.Connect.Infrastructure.Factories;
using Silhouette.Connect.Initialization;
using Silhouette.Connect.Outgoing;
using Silhouette.Connect.Properties;
using Silhouette.Connect.Services;
using Silhouette.Connect.UI;
using Silhouette.Connect.UI.Views;
using Silhouette.Connect.UI.Views.ApplicationStartup;
using Silhouette.Shared.Settings;
using Silhouette.Synchronisation;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Silhouette.Connect
{
	public static class Program
	{
		/// <summary>
		/// Error code that HttpListenerException reports when the listener port is already taken;
		/// RunApplication compares the inner exception's ErrorCode against it.
		/// </summary>
		private const int PortAlreadyBeingUsedError = 183;
		/// <summary>
		/// ShowWindow command passed to restore the other instance's window before it is brought to
		/// the foreground.
		/// </summary>
		private const uint ShowWindowRestore = 9;
		private static PridaDex.NorteRen norteRen;
		/// <summary>
		/// Holds either the in-use ShellForm or the container-resolved one; MainForm exposes it as
		/// the last-resort shell for GetShell in FormExtensions.
		/// </summary>
		private static ShellForm mainForm;
		/// <summary>
		/// Assigned once in Run before settings load; ShutdownSqlInstanceIfRequired and
		/// RunApplication resolve from it, so they only work while it is set and not yet disposed.
		/// </summary>
		internal static IWindsorContainer WindsorContainer { get; private set; }
		public static IShell MainForm { get { return mainForm; } }

		[STAThread]
		public static void Main(string[] args)
		{
			norteRen = NorteRenConfiguration.Activate();
			// ThreadException receives exceptions left unhandled on the UI thread during
			// Application.Run, and ends the process through Application_ThreadException.
			Application.ThreadException += Application_ThreadException;
			Application.ApplicationExit += ApplicationOnApplicationExit;
			Log.StartLogging();
			try
			{
				// Examples: ["--SETUP"] gives Setup, ["abc"] gives ProcessOidcCallback, and [] or
				// ["a","b"] give Normal.
				RunMode runMode = GetMode(args);

				if ( runMode == RunMode.ProcessOidcCallback )
				{
					// The callback is handled in this short-lived process, which returns before
					// the single-instance check or the container are ever touched.
					OidcCallbackHandler.ProcessCallback(args[0]);
					return;
				}

				Run(runMode);
			}
			finally
			{
				// Runs on every normal return, but not where Environment.Exit ends the process
				// from inside a catch block.
				LogManager.Shutdown();
			}
		}

		private static RunMode GetMode(string[] args)
		{
			// Any single argument other than "--setup" (matched case-insensitively) is taken as an
			// OIDC callback payload, including an unrecognised flag.
			if (args.Length == 1)
			{
				if (args[0].Equals("--setup", StringComparison.OrdinalIgnoreCase))
				{
					return RunMode.Setup;
				}
				else
				{
					return RunMode.ProcessOidcCallback;
				}
			}

			// Extra arguments are only logged, and the mode falls back to Normal.
			if (args.Length > 1)
			{
				Log.WarnFormat("Unexpected command line parameters. {0} found", args.Length);
			}

			return RunMode.Normal;
		}

		private static void Run(RunMode runMode)
		{
			Log.Info("Starting up SilhouetteConnect 4.20.28.0");
			try
			{
				// Throws on a non-STA thread; the general catch below then logs the error and
				// exits with code 1.
				VerifyThreadApartmentState();

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				
				// The verifier stays alive until this using block ends, which spans the whole
				// application run.
				using(SingleApplicationInstanceVerifier appVerifier = new SingleApplicationInstanceVerifier())
				{
					if (appVerifier.RunState != SingleApplicationInstanceState.OnlyInstance)
					{
						if (appVerifier.RunState == SingleApplicationInstanceState.AnotherUserIsRunningSilhouetteConnect)
						{
							ShowApplicationInUseView();
						}
						else if (appVerifier.RunState == SingleApplicationInstanceState.CurrentUserIsRunningSilhouetteConnect)
						{
							BringRunningSilhouetteConnectToFront();
						}
						// All three non-sole states end here, after any in-use view has been
						// closed.
						return; // Prevent a second instance from starting up
					}

					// Relative paths used later in the run resolve against the application folder
					// from this point on.
					ConfigureFileLocations();
					// DefaultSettings takes a factory, so the method group supplies fresh API
					// serializer settings each time a default serializer is created.
					JsonConvert.DefaultSettings = JsonConfiguration.GetApiSerializerSettings;
					SilhouetteApi.EnsureApiLoaded();
					ServiceViewHack.Hack();
					ColorCorrectionLoader.Init();

					IWindsorContainer windsorContainer = ContainerInitialization.CreateAndRegister();
					WindsorContainer = windsorContainer;

					// Disposing the container at the end releases what it resolved; the SQL
					// shutdown in the inner finally runs before that.
					using(windsorContainer)
					{
						// The failure has already been logged and shown to the user, so startup
						// just ends.
						if (InitialiseOrganisationSettings(WindsorContainer) == false)
						{
							return;
						}

						try
						{
							RunApplication(runMode);
						}
						finally
						{
							// Stops the SQL instance even when the form loop throws, while the
							// container is still usable.
							ShutdownSqlInstanceIfRequired();
						}
					}
				}
			}
			catch (PortConflictException e)
			{
				Log.Error("Port Conflict - probably another user has SilhouetteConnect running");
				ShowApplicationInUseView();
			}
			catch (Exception exception)
			{
				try
				{
					// Logging and handling sit inside try so the finally still waits for dialog
					// threads and exits with code 1, even if they throw.
					Log.Fatal("Fatal Error", exception);
					PridaDex.ExceptionHandler.HandleException(exception);
				}
				finally
				{
					DialogLauncher.WaitThreadsToFinish();
					Environment.Exit(1);
				}
			}
		}

		/// <summary>
		/// Returns true only after the settings directory exists and the settings reload. An
		/// IOException shows the file-rights message; any other exception shows the
		/// invalid-settings message; both return false.
		/// </summary>
		private static bool InitialiseOrganisationSettings(IWindsorContainer windsorContainer)
		{
			IConnectDirectoryManager directoryManager = null;
			try
			{
				directoryManager = windsorContainer.Resolve<IConnectDirectoryManager>();
				// CreateDirectory does nothing if the directory already exists.
				Directory.CreateDirectory(directoryManager.SettingsDirectory);
				OrganisationSettings.SettingsFilePath = directoryManager.OrganisationSettingsFilePath;
				OrganisationSettings.Reload();
				// Reads from the freshly reloaded instance, so it must follow Reload.
				GuidSequential.EnableSequentialGuids = OrganisationSettings.Instance.SequentialGuids;
				return true;
			}
			catch (IOException e)
			{
				Log.Error(Resources.InsufficientFileRights, e);
				MessageBox.Show(Resources.InsufficientFileRights, Resources.SilhouetteConnect, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception e)
			{
				Log.Error(Resources.InvalidSettingsFile, e);
				MessageBox.Show(
					Resources.InvalidSettingsFile, Resources.SilhouetteConnect, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// directoryManager is null when Resolve itself threw; otherwise it is released
				// whether or not loading succeeded.
				if (directoryManager != null)
				{
					windsorContainer.Release(directoryManager);
				}
			}
			return false;
		}

		private static void ShowApplicationInUseView()
		{
			// Built directly, with no container, because the container is never created on the
			// paths that reach this view.
			mainForm = new ShellForm(new ApplicationInUseView(), null, new EventAggregator(new ConnectDispatcher()));
			Application.Run(mainForm);
		}

		private static void BringRunningSilhouetteConnectToFront()
		{
			Process thisProcess = Process.GetCurrentProcess();
			Process[] processes = Process.GetProcessesByName(thisProcess.ProcessName);
			foreach (Process process in processes)
			{
				// Raises the first other process with the same name, then stops looking.
				if (process.Id != thisProcess.Id)
				{
					NativeMethods.ShowWindow(process.MainWindowHandle, ShowWindowRestore);
					NativeMethods.SetForegroundWindow(process.MainWindowHandle);
					return;
				}
			}
			Log.Warn("Failed to find other SilhouetteConnect instance to bring to front.");
		}

		private static void ShutdownSqlInstanceIfRequired()
		{
			IDatabaseInstanceManagerFactory databaseInstanceManagerFactory = WindsorContainer.Resolve<IDatabaseInstanceManagerFactory>();
			var instanceManager = databaseInstanceManagerFactory.Resolve();
			instanceManager.StopSqlInstance();
			WindsorContainer.Release(databaseInstanceManagerFactory);
		}

		private static void ConfigureFileLocations()
		{
			Log.InfoFormat("Setting current directory to {0}", DirectoryManager.ApplicationFolder);
			Directory.SetCurrentDirectory(DirectoryManager.ApplicationFolder);
		}

		private static void RunApplication(RunMode runMode)
		{
			try
			{
				// Disposing the listener when Application.Run returns ties its lifetime to the
				// main form's message loop.
				using (WebApp.Start<Startup>(M2ConnectionConstants.OwinListenerEndpoint))
				{
					// forceModeSelection is true only in Setup mode, and is passed to the
					// container by argument name.
					StartupView startupView = WindsorContainer.Resolve<StartupView>(Castle.MicroKernel.Arguments.FromProperties(new { forceModeSelection = runMode == RunMode.Setup }));
					mainForm = WindsorContainer.Resolve<ShellForm>(Castle.MicroKernel.Arguments.FromProperties(new { initialView = startupView }));

					Application.Run(mainForm);
				}
			}
			catch (TargetInvocationException t)
			{
				// WebApp.Start throws a TargetInvocationException when the port can't be bound, not the HttpListenerException
				// we really expect. 
				if(t.InnerException is System.Net.HttpListenerException listenerException &&
				   listenerException.ErrorCode == PortAlreadyBeingUsedError)
				{
					// Rethrown as PortConflictException so Run shows the in-use view instead of
					// the fatal-error path.
					throw new PortConflictException(listenerException.Message, t);
				}
				else
				{
					// Any other inner exception is rethrown unchanged, keeping its stack trace.
					throw;
				}
			}
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			try
			{
				Log.Fatal("Unhandled Thread Exception", e.Exception);
				PridaDex.ExceptionHandler.HandleException(e.Exception);
			}
			finally
			{
				DialogLauncher.WaitThreadsToFinish();
				Environment.Exit(1);
			}
		}

		/// <summary>
		/// API requires the main thread to be in an STA state
		/// </summary>
		private static void VerifyThreadApartmentState()
		{
			var state = Thread.CurrentThread.GetApartmentState();
			Log.DebugFormat("ApartmentState '{0}'", state);
			if (state != ApartmentState.STA)
			{
				throw new Exception(string.Format("ApartmentState required to be STA. Was: {0}", state));
			}
		}

		private static void ApplicationOnApplicationExit(object sender, EventArgs e)
		{
			// Runs when the Windows Forms message loop ends.
			CameraControllerInstance.DisposeCameraControllerIfRequired();
		}

		private enum RunMode
		{
			Setup,
			Normal,
			ProcessOidcCallback,
		}
	}
}
