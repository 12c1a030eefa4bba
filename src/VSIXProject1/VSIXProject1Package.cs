using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using EnvDTE80;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;
using EvteRio.HelpViewer;
namespace VSIXProject1
{
	/// <summary>
	/// This is the class that implements the package exposed by this assembly.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The minimum requirement for a class to be considered a valid package for Visual Studio
	/// is to implement the IVsPackage interface and register itself with the shell.
	/// This package uses the helper classes defined inside the Managed Package Framework (MPF)
	/// to do it: it derives from the Package class that provides the implementation of the
	/// IVsPackage interface and uses the registration attributes defined in the framework to
	/// register itself and its components with the shell. These attributes tell the pkgdef creation
	/// utility what data to put into .pkgdef file.
	/// </para>
	/// <para>
	/// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
	/// </para>
	/// </remarks>
	[PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
	[ProvideAutoLoad(VSConstants.UICONTEXT.SolutionExists_string, PackageAutoLoadFlags.BackgroundLoad)]
	[Guid(VSIXProject1Package.PackageGuidString)]
	public sealed class VSIXProject1Package : AsyncPackage
	{
		/// <summary>
		/// VSIXProject1Package GUID string.
		/// </summary>
		public const string PackageGuidString = "e265451e-aa6b-4d5d-b68b-61046e9d2973";

		#region Package Members

		/// <summary>
		/// Initialization of the package; this method is called right after the package is sited, so this is the place
		/// where you can put all the initialization code that rely on services provided by VisualStudio.
		/// </summary>
		/// <param name="cancellationToken">A cancellation token to monitor for initialization cancellation, which can occur when VS is shutting down.</param>
		/// <param name="progress">A provider for progress updates.</param>
		/// <returns>A task representing the async work of package initialization, or an already completed task if there is none. Do not return null from this method.</returns>
		protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
		{
			// DTE and command events must be used on the UI thread, so initialization switches
			// there first.
			await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
			await InitHelpEventsAsync();
		}

		public Task InitHelpEventsAsync()
		{
			// Any failure during setup is shown to the user instead of failing package
			// initialization.
			try
			{
				ThreadHelper.ThrowIfNotOnUIThread("InitHelpEventsAsync");
				dte = (DTE2)GetService(typeof(_DTE));

				var f1HelpCmd = dte.Commands.Item("Help.F1HELP");
				// The F1 command and the second command share one handler, so both routes into
				// help are intercepted.
				f1HelpEvent = dte.Events.get_CommandEvents(f1HelpCmd.Guid, f1HelpCmd.ID);
				helpEvent = dte.Events.get_CommandEvents("{278C90C9-EFD6-47A6-A218-15E7DD720226}", 611);
				f1HelpEvent.BeforeExecute += HelpEvent_BeforeExecute;
				helpEvent.BeforeExecute += HelpEvent_BeforeExecute;
				CommonUtils.PatchMSDNCommand(this);
			}
			catch(Exception ex)
			{
				CommonUtils.ShowError(ex);
			}
			return Task.CompletedTask;

		}

		/// <summary>
		/// The CommandEvents objects are kept in fields so the subscriptions stay alive; a
		/// local-only reference may be collected and stop raising events.
		/// </summary>
		private EnvDTE.CommandEvents helpEvent, f1HelpEvent;
		EnvDTE80.DTE2 dte;
		private void HelpEvent_BeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			ThreadHelper.ThrowIfNotOnUIThread("HelpEvent_BeforeExecute");
			// ContextAttributes is read on each request because the help keywords follow the
			// active window and selection at the moment F1 is pressed.
			var contextAttributes = dte.ActiveWindow.DTE.ContextAttributes;
			if (contextAttributes == null)
				return;
			// Refresh is called before enumerating so the attributes reflect the current caret
			// context rather than a stale snapshot.
			contextAttributes.Refresh();
			contextAttributes.HighPriorityAttributes?.Refresh();
			// Context attributes and high-priority attributes are merged so that keywords from
			// either source can supply the vendor parameters; Union removes only duplicates that
			// compare as the same object, so attributes that share a name are grouped into one entry
			// holding the values of both.
			var attributes = contextAttributes.Cast<ContextAttribute>().Union((contextAttributes.HighPriorityAttributes?.Cast<ContextAttribute>()) ?? Enumerable.Empty<ContextAttribute>());
			if (CommonUtils.ProcessIgridHelpContextAttributes(attributes.GroupBy(el => el.Name).ToDictionary(g => g.Key, g => g.SelectMany(el => el.Values.Cast<string>()).ToList())))
				CancelDefault = true;
		}

		/// <summary>
		/// Dispose the package.
		/// </summary>
		/// <param name="disposing">If true, Dispose is being called explicitly.</param>
		protected override void Dispose(bool disposing)
		{
			// The temporary folder is removed before the base package releases its services.
			CommonUtils.DeleteTempFolder();
			base.Dispose(disposing);
		}
		#endregion
	}
}
