namespace Jalrovel.Reegenerator.VsPackage
{
	using Jalrovel.Reegenerator.Generators;
	using Jalrovel.Reegenerator.Wrappers;
	using EnvDTE;
	using EnvDTE80;
	using Microsoft.VisualStudio;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.OLE.Interop;
	using Microsoft.VisualStudio.TextTemplating.VSHost;
	using System.ComponentModel.Design;
	using System.Diagnostics;
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.IO;
	using Microsoft.Win32;
	using System.Runtime.InteropServices;
	using System.Reflection;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Json;
	using System.Security.Cryptography;
	using System.Threading.Tasks;
	using System.Windows.Controls;
    using System.Windows.Threading;
    using MessageBox = System.Windows.Forms.MessageBox;
    using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
    using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
    using VSMessageBox = System.Windows.MessageBox;
    using VSMessageBoxOption = System.Windows.MessageBoxOptions;
    using VSMessageBoxResult = System.Windows.MessageBoxResult;
    using VSMessageBoxButton = System.Windows.MessageBoxButton;
    using VSMessageBoxImage = System.Windows.MessageBoxImage;
    using Task = System.Threading.Tasks.Task;
    using ProjectItem = Jalrovel.Reegenerator.Wrappers.ProjectItem;

	/// <summary>
	///     This is the class that implements the package exposed by this assembly.
	///
	///     The minimum requirement for a class to be considered a valid package for Visual Studio
	///     is to implement the IVsPackage interface and register itself with the shell.
	///     This package uses the helper classes defined inside the Managed Package Framework (MPF)
	///     to do it: it derives from the Package class that provides the implementation
	///     of the IVsPackage interface and uses the registration attributes defined
	///     in the framework to register itself and its components with the shell.
	///     These attributes tell the pkgdef creation utility what data to put into .pkgdef file.
	///     The package is loaded in the background when a solution exists.
	/// </summary>
	// ----------------------------------------------------------------------------------------------------
	[ProvideCodeGeneratorAttribute(typeof(RgenTemplate), "RgenTemplate", "Generates a renderer class from a template.", true)]
	[ProvideCodeGeneratorAttribute(typeof(RgenRenderer), "RgenRenderer", "Executes one ore more renderers on a project item.", true)]
	[InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)] // Info on the product for the Splash screen and the Help About dialogue
	[Guid("4CA7BBC7-363A-42af-A51E-741ED3462667")]
	[PackageRegistration(AllowsBackgroundLoading = true, UseManagedResourcesOnly = true)]
	[ProvideMenuResource(1000, 1)]
	[ComVisible(true)]
	[ProvideAutoLoad(UIContextGuids80.SolutionExists, PackageAutoLoadFlags.BackgroundLoad)]
	// ----------------------------------------------------------------------------------------------------
	[ProvideOptionPage(typeof(OptionsPageGeneral), "Reegenerator", "General", 0, 0, true)]
	// ----------------------------------------------------------------------------------------------------
	public sealed class VsPackage
		: AsyncPackage
		, IOleComponent
        , IVsInstalledProduct
    {
        public static VsPackage Current = null;

		private DocumentEvents documentEvents;
		private BuildEvents buildEvents;

		private uint _oleComponentID;
		private IOleComponentManager mgr;
		private DTE dte;
		
		/// <summary> Gets the session id to correlate logging of generator execution and IDE startup. </summary>
		internal Guid SessionId = Guid.NewGuid();

		#region Private key
		/// <summary> A 1024 bit RSA asymmetric key. </summary>
		private const int asymmetricKeySize = 1024;

		private const bool optimalPadding = false;

		/// <summary> The only part of the key that is standard is the exponent - 0x10001 = 65537 - everything else is system generated. </summary>
		private const string publicKey = "<RSAKeyValue><Modulus>yOTBHOG8Hbo5ahw5+37FX3tFx9rwK+nMpQWKD1G9HzKcW9Uc4raOZpHANRIWyHy2mUWPUVYFcvf3ncFmqmUZdDtXaN9Qn8AKxj6IwbY+nj7QTgfVVJTcszc1NyfK1GsRrjlALP/R3RuYhvnoQZqxE95B82vBh2a9jKkW6OMiT6E=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		/// <summary> A 32 byte symmetric key used by AES to encode the content. </summary>
		private const int symmetricKeySize = 32;

		/// <summary> InitializationVector size for the symmetric AES encryption. </summary>
		private const int symmetricIVSize = 16;

		/// <summary> Combines the key and vector into a 48 byte (fixed length) block that is encrypted with the public key. </summary>
		private const int symmetricFullKeySize = 48;
		#endregion

		private static bool firstRunChecked;

		public VsPackage()
		{
        }

		/// <summary>
		/// Starts the package when Visual Studio loads it: makes it Current, sends Reegenerator's trace to its output
		/// pane, hooks the save and build triggers, registers for idle time (first run, custom tool idle work),
		/// associates the .rgt files and adds the menu commands.
		/// </summary>
		protected override async Task InitializeAsync(System.Threading.CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
		{
            Current = this;
            await base.InitializeAsync(cancellationToken, progress);
            await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            DTE dte = await GetServiceAsync<DTE>();
            Reegenerator.Trace.Add(new OutputPaneTraceListener(dte));

            documentEvents = dte.Events.DocumentEvents;
            documentEvents.DocumentSaved += DocumentEvents_DocumentSaved;
            buildEvents = dte.Events.BuildEvents;
            buildEvents.OnBuildBegin += BuildEvents_OnBuildBegin;

            await RegisterForIdleTimeAsync(dte);
            AssociateIcon(dte);
            LogSession(new LogSessionData { SessionId = SessionId, VSVersion = dte.Version, RGenVersion = GetType().Assembly.GetName().Version.ToString() });

            foreach (UI.MenuCommandBase command in CreateMenuCommands())
            {
                await command.AddToVisualStudioAsync();
            }
            UI.MenuCommandRegister.Add(this);
		}

		/// <summary>
		/// The menu commands: each Solution Explorer or editor command, hidden where it does not apply, and its Tools
		/// menu copy at 0x9nn, greyed out instead. The Reegenerate command's id is Manage Renderers' (0x100), so it is
		/// not among them.
		/// </summary>
		private IEnumerable<UI.MenuCommandBase> CreateMenuCommands()
		{
            return new UI.MenuCommandBase[]
            {
                new MenuCommandManageRenderers(this), new MenuCommandManageRenderers(this, PkgCmdIDList.cmdidToolsManageRenderers, true),
                new MenuCommandAttachXsd(this), new MenuCommandAttachXsd(this, PkgCmdIDList.cmdidToolsAttachXsd, true),
                new MenuCommandDetach(this), new MenuCommandDetach(this, PkgCmdIDList.cmdidToolsDetach, true),
                new UI.MenuCommandPauseResume(this, false), new UI.MenuCommandPauseResume(this, PkgCmdIDList.cmdidToolsDisable, false, true),
                new UI.MenuCommandPauseResume(this, true), new UI.MenuCommandPauseResume(this, PkgCmdIDList.cmdidToolsEnable, true, true),
                new UI.MenuCommandDebug(this), new UI.MenuCommandDebug(this, PkgCmdIDList.cmdidToolsDebug, true),
                new UI.MenuCommandUpgrade(this), new UI.MenuCommandUpgrade(this, PkgCmdIDList.cmdidToolsUpgrade, true),
                new UI.MenuCommandRunRenderers(this), new UI.MenuCommandRunRenderers(this, PkgCmdIDList.cmdidToolsRunRenderers, true),
                new UI.MenuCommandRunSnippet(this), new UI.MenuCommandRunSnippet(this, PkgCmdIDList.cmdidToolsRunSnippet, true),
                new MenuCommandViewCodeBehind(this), new MenuCommandViewCodeBehind(this, PkgCmdIDList.cmdidToolsViewCodeBehind, true),
                new MenuCommandViewCodeGenerated(this), new MenuCommandViewCodeGenerated(this, PkgCmdIDList.cmdidToolsViewCodeGenerated, true),
            };
		}

		/// <summary> When a build starts, runs the items of each project whose trigger is Build, reporting in the output pane. </summary>
		private void BuildEvents_OnBuildBegin(vsBuildScope scope, vsBuildAction action)
		{
            OutputPaneTraceListener listener = Reegenerator.Trace.Listeners.OfType<OutputPaneTraceListener>().FirstOrDefault();
            IVsSolution solution = GetService(typeof(SVsSolution)) as IVsSolution;
            if (listener == null || solution == null || dte == null)
            {
                return;
            }
            foreach (Wrappers.Project project in Wrappers.Solution.GetSolutionProjects(dte.Solution).Values)
            {
                IVsHierarchy hierarchy;
                if (ErrorHandler.Succeeded(solution.GetProjectOfUniqueName(project.UniqueName, out hierarchy)))
                {
                    // The flag starts false in each walk, so each project with Build triggers gets its header line.
                    Wrappers.Solution.TraverseHierarchy(hierarchy, GetAttachedProjectItems_BeforeProcessingNode, null, null, new object[] { listener, false });
                }
            }
		}

        /// <summary> Called by VS on any document save event. Executes the generator if Execution trigger type is
		///     <see cref="ExecutionTrigger.Save"/>. </summary>
		/// <param name="document"> The saved document. </param>
		private void DocumentEvents_DocumentSaved(Document document)
        {
            // Every failure, including one thrown while wrapping the item or reading its
            // directives, is swallowed so that a save is never interrupted by this handler.
            try
            {
                ProjectItem pi = ProjectItem.FromProjectItem(document.ProjectItem);

                // Items that already have a custom tool are regenerated by that tool, so only
                // items without one are run here.
                if (string.IsNullOrEmpty(pi.CustomTool))
                {
                    RgenAttachInfo ai = pi.DirectivesManager.SafeGetDirectives(false);
                    if ((ai != null) && ai.IsEnabled && (ai.ExecutionTrigger == ExecutionTrigger.Save))
                    {
                        Guid executionId = Guid.NewGuid();
                        Stopwatch watch = new Stopwatch();
                        watch.Start();
                            try
                            {
                                pi.RunCustomTool();
                                watch.Stop();
                                // Only runs outside a custom tool are logged here, because
                                // RgenRenderer.GenerateCode logs its own runs under the
                                // "CustomTool" trigger.
                                if (string.IsNullOrEmpty(pi.CustomTool))
                                {
                                    LogGeneratorExecution(executionId, "Save", pi, watch.Elapsed);
                                }
                            }
                            catch (Exception ex)
                            {
                                watch.Stop();
                                if (string.IsNullOrEmpty(pi.CustomTool))
                                {
                                    LogGeneratorExecution(executionId, "Save", pi, watch.Elapsed, ex);
                                }
                                // Unlike the build path, a failure on save is shown to the user in
                                // a message box.
                                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK,
                                                                     System.Windows.Forms.MessageBoxIcon.Hand);
                            }
                    }
                }
            }
            catch
            {
            }
        }

		/// <summary> Callback function for the items of a project. Runs the custom tool of each item that has an enabled Build execution trigger
		///     and writes the progress to the output pane. </summary>
		/// <param name="vsHierarchy"> The project which contains this item. </param>
		/// <param name="itemId"> The id of the project item. </param>
		/// <param name="hierarchyPath"> Full name of the hierarchy. </param>
		/// <param name="context"> An array holding the output pane listener and a flag that is set once the header has been written. </param>
		/// <returns> The context object entered as a parameter. </returns>
		private static object GetAttachedProjectItems_BeforeProcessingNode(IVsHierarchy vsHierarchy, uint itemId, string hierarchyPath, object context)
        {
            // Any failure on one node is swallowed, so the walk goes on and the same context is
            // returned.
            try
            {
                object projItemPropValue;
                if (ErrorHandler.Succeeded(vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_ExtObject, out projItemPropValue)))
                {
                    if (projItemPropValue is EnvDTE.ProjectItem)
                    {
                        ProjectItem item = ProjectItem.FromProjectItem((EnvDTE.ProjectItem)projItemPropValue);
                        RgenAttachInfo ai = item.DirectivesManager.SafeGetDirectives(false);

                        // Only items whose directives are enabled and whose trigger is Build are
                        // run; all other nodes pass through unchanged.
                        if ((ai != null) && (ai.ExecutionTrigger == ExecutionTrigger.Build) && ai.IsEnabled)
                        {
                            // The context must be an object array: index 0 holds the output pane
                            // listener and index 1 a bool that starts false.
                            object[] outputAndCounter = (object[])context;
                            OutputPaneTraceListener listener = (OutputPaneTraceListener)outputAndCounter[0];

                            // The header line is written once, on the first matching item, and the
                            // flag is then set to true.
                            if (!(bool)outputAndCounter[1])
                            {
                                listener.WriteLine(string.Format("------ Reegenerator build triggers processing started: Project: {0} ------", item.Project.Name));
                                outputAndCounter[1] = true;
                            }

                            // Write leaves the line open, so it is finished either by an empty
                            // WriteLine on success or by " - Failed: message".
                            listener.Write(string.Format("   {0} -> Reegenerator processing {1}", item.Project.Name, item.FullPath));

                            Guid executionId = Guid.NewGuid();
                            Stopwatch watch = new Stopwatch();
                            watch.Start();
                                try
                                {
                                    item.RunCustomTool();
                                    watch.Stop();
                                    if (string.IsNullOrEmpty(item.CustomTool))
                                    {
                                        // This static callback reaches the package through
                                        // Current, so Current must be set before a build walk
                                        // starts.
                                        Current.LogGeneratorExecution(executionId, "Build", item, watch.Elapsed);
                                    }
                                    listener.WriteLine(string.Empty);
                                }
                                catch (Exception ex)
                                {
                                    watch.Stop();
                                    if (string.IsNullOrEmpty(item.CustomTool))
                                    {
                                        Current.LogGeneratorExecution(executionId, "Build", item, watch.Elapsed, ex);
                                    }
                                    listener.WriteLine(string.Format(" - Failed: {0}", ex.Message));
                                }
                        }
                    }
                }
            }
            catch
            {
            }

            return context;
        }
		
		/// <summary> Helper method to get a VS service. Leaves us open to some unit testing opportunities. </summary>
		/// <typeparam name="T"> The (interface) type of the service to retrieve. </typeparam>
		/// <returns> A service of requested type from VS's service container. </returns>
		internal async Task<T> GetServiceAsync<T>()
        {
            return (T)await GetServiceAsync(typeof(T));
		}

		/// <summary> Helper method to get a VS service. Leaves us open to some unit testing opportunities. </summary>
		/// <typeparam name="T">    Type returned by this method. </typeparam>
		/// <typeparam name="I">    The (interface) type of the service to retrieve. </typeparam>
		/// <returns> A service of requested type from VS's service container. </returns>
		internal async Task<T> GetServiceAsync<T, I>()
        {
            return (T)await GetServiceAsync(typeof(I));
		}

		/// <summary> Gets a VS service, as <see cref="GetServiceAsync{T}"/> does, synchronously. </summary>
		internal T GetService<T>()
        {
            return (T)GetService(typeof(T));
		}

		/// <summary> Gets the VS service registered as <typeparamref name="I"/>, as <see cref="GetServiceAsync{T, I}"/> does, synchronously. </summary>
		internal T GetService<T, I>()
        {
            return (T)GetService(typeof(I));
		}

		/// <summary>
		/// Service creator callback; provides no services.
		/// </summary>
		private object CreateService(IServiceContainer container, Type serviceType)
		{
            return null;
        }

		/// <summary> Revokes the OLE component and disposes the package. </summary>
		/// <param name="disposing"> true to release, false not to. </param>
		protected override void Dispose(bool disposing)
        {
            try
            {
                // Revoking the component needs the main thread, so Dispose blocks until that has
                // been done; base.Dispose runs even if it throws.
                this.JoinableTaskFactory.Run(async delegate
                {
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                    await this.DisposeIOLEComponentAsync();
                });
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

		/// <summary>
		/// Loads a string resource of this package.
		/// </summary>
		private string GetResourceString(string resourceName)
		{
            IVsResourceManager resourceManager = GetService(typeof(SVsResourceManager)) as IVsResourceManager;
			if (resourceManager == null)
			{
				throw new InvalidOperationException("Could not get SVsResourceManager service. Make sure the package is Sited before calling this method");
			}
			string resourceValue;
			// The package GUID and the lookup id -1 make the resource manager look the name up
			// among this package's resources.
			Guid packageGuid = this.GetType().GUID;
			int hr = resourceManager.LoadResourceString(ref packageGuid, -1, resourceName, out resourceValue);
			ErrorHandler.ThrowOnFailure(hr);
			return resourceValue;
		}

		/// <summary>
		/// Writes the HKCU Registry settings for the .rgt extension: perceived type, icon and the command that opens it with VS.
		/// </summary>
		private void AssociateIcon(DTE dte)
        {
            try
            {
                if (dte != null)
                {
                    var extension = ".rgt";
                    // Keys are written under HKCU\Software\Classes, so no elevation is needed, and
                    // the setting applies to the current user only.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(string.Format(@"Software\Classes\{0}", extension)))
                    {
                        key.SetValue("PerceivedType", "text");
                        string iconPath = Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), "Renderer.ico");
                        key.CreateSubKey("DefaultIcon").SetValue(string.Empty, iconPath);
                        // The open command starts the same devenv executable as the running IDE,
                        // passing the file with /dde.
                        key.CreateSubKey(@"Shell\Open\Command").SetValue(string.Empty, string.Format("\"{0}\" /dde \"%1\"", dte.FullName));
                    }
                }
            }
            catch
            {
            }
        }

		/// <summary> Logs the given content. Does nothing. </summary>
		internal void Log<T>(ELogType logType, T content) where T : class
        {
        }

		/// <summary> Logs session data. </summary>
		internal void LogSession(LogSessionData logSessionData)
        {
            if (logSessionData != null)
                Log(ELogType.Session, logSessionData);
        }

		/// <summary> Logs generator execution in Visual Studio IDE (except for custom tools). </summary>
		/// <param name="executionId">       The queue id. </param>
		/// <param name="trigger">           The trigger. </param>
		/// <param name="projectItem">       The project item. </param>
		/// <param name="duration">          The execution time. </param>
		/// <param name="e">                 (Optional) the Exception. </param>
		internal void LogGeneratorExecution(Guid executionId, string trigger, Reegenerator.Wrappers.ProjectItem projectItem, TimeSpan duration, Exception e = null)
        {
            try
            {
                // Runs without a trigger or a project item are not logged.
                if (string.IsNullOrEmpty(trigger) || (projectItem == null))
                    return;

                string attachedRenderers = string.Empty;
                RgenAttachInfo directives = projectItem.DirectivesManager.SafeGetDirectives(false);
                if ((directives != null) && (directives.AttachedRenderers != null))
                    attachedRenderers = string.Join(",", directives.AttachedRenderers.Select((ar) => ar.ClassName));          

                LogGeneratorExecutionData data = new LogGeneratorExecutionData()
                {
                    ExecutionId = executionId,
                    SessionId = this.SessionId,
                    Trigger = trigger,
                    ProjectItemName = projectItem.Name,
                    AttachedRenderers = attachedRenderers,
                    Duration = (int)duration.TotalMilliseconds
                };

                if (e != null)
                {
                    // Only the innermost exception is recorded, because outer wrappers usually
                    // carry a generic message.
                    while (e.InnerException != null)
                        e = e.InnerException;

                    // The short message is cut to asymmetricKeySize characters, that is 1024, and
                    // the full text below is cut to 4000.
                    data.Message = e.Message.Substring(0, Math.Min(e.Message.Length, asymmetricKeySize));
                    data.FullMessage = e.ToString();
                    if (data.FullMessage.Length > 4000)
                        data.FullMessage = data.FullMessage.Substring(0, 4000);
                }

                Log(ELogType.GeneratorExecution, data);
            }
            catch
            {
            }
        }

		/// <summary> Serializes the info to JSON and encrypts it with a random AES 256 bit key; the key and vector are written first, encrypted with the RSA public key. </summary>
		/// <param name="stream">   The output stream. </param>
		/// <param name="info">     The instance to be encrypted. </param>
		internal void Encrypt<T>(Stream stream, T info) where T: class
        {
            using (var aes = new AesCryptoServiceProvider())
            {
                // The key and IV lengths below must match these sizes: a 32 byte key for 256 bits
                // and a 16 byte IV for the 128 bit block.
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.FeedbackSize = 8;
                aes.BlockSize = 128;

                RandomNumberGenerator rng = RandomNumberGenerator.Create();

                byte[] key = new byte[symmetricKeySize]; // 256 bit
                rng.GetBytes(key);
                aes.Key = key;

                byte[] vector = new byte[symmetricIVSize]; // 128 bit - IV must match BlockSize
                rng.GetBytes(vector);
                aes.IV = vector;

                // RSA encrypt key (its data) and vector, so that they are not stored in cleartext
                byte[] cipherKeyData = new byte[symmetricFullKeySize];
                key.CopyTo(cipherKeyData, 0);
                // Layout of the 48 byte block: key bytes 0 to 31, then IV bytes 32 to 47.
                vector.CopyTo(cipherKeyData, symmetricKeySize);

                using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(asymmetricKeySize))
                {
                    RSA.FromXmlString(publicKey);

                    // With PKCS#1 v1.5 padding a 1024 bit key takes at most 117 bytes, so the 48
                    // byte block fits, and the output is always 128 bytes.
                    byte[] rsaEncys = RSA.Encrypt(cipherKeyData, optimalPadding);
                    // The stream therefore begins with a fixed 128 byte RSA block, and the AES
                    // ciphertext follows it directly.
                    stream.Write(rsaEncys, 0, rsaEncys.Length);
                }

                // isStreamOwner is false, so the caller's stream stays open after the final block
                // has been flushed.
                using (CryptoStreamEx crypto = new CryptoStreamEx(stream, aes.CreateEncryptor(), CryptoStreamMode.Write, false))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                    serializer.WriteObject(crypto, info);
                }
            }
        }

		/// <summary> Unregisters the OLE component if it was registered. </summary>
		private async Task DisposeIOLEComponentAsync()
		{
			// Revoke the IOleComponent we created
			if (_oleComponentID != 0)
			{
				var componentManager = await GetServiceAsync(typeof(SOleComponentManager)) as IOleComponentManager;
				if (componentManager != null)
				{
					componentManager.FRevokeComponent(_oleComponentID);
				}

				// The id is reset so that a second call does nothing and a later registration can
				// take place.
				_oleComponentID = 0;
			}
		}
        
		/// <summary> Registers this package as an OLE component to receive idle time. </summary>
		private async Task RegisterForIdleTimeAsync(DTE dte)
		{
            this.dte = dte;
            mgr = await GetServiceAsync(typeof(SOleComponentManager)) as IOleComponentManager;

            // The component is registered only once; a nonzero id means it is already registered.
            if ((_oleComponentID == 0) && (mgr != null))
            {
                OLECRINFO[] crinfo = new OLECRINFO[1];
                crinfo[0].cbSize = (uint)Marshal.SizeOf(typeof(OLECRINFO));
                crinfo[0].grfcrf = (uint)_OLECRF.olecrfNeedIdleTime |
                                    (uint)_OLECRF.olecrfNeedPeriodicIdleTime;
                crinfo[0].grfcadvf = (uint)(_OLECADVF.olecadvfModal |
                                            _OLECADVF.olecadvfRedrawOff |
                                            _OLECADVF.olecadvfWarningsOff);
                // Periodic idle callbacks come at intervals of 1000 ms.
                crinfo[0].uIdleTimeInterval = 1000;
                mgr.FRegisterComponent(this, crinfo, out _oleComponentID);
            }
        }

		/// <summary>
		/// Called when new OLE message arrives to determine whether the component should 
		/// continue pumping messages in its message loop.
		/// </summary>
		/// returns 0, when you want to terminate the current message loop (eg when component is doing modal loop); otherwise, 1. 
		int IOleComponent.FContinueMessageLoop(uint uReason, IntPtr pvLoopData, MSG[] pMsgPeeked)
		{
			// most common case - when one component is doing message loop, other components should continue to pump their messages
			return 1;
		}
        
		private void CheckFirstRun(DTE dte)
		{
            try
            {
                if (Reegenerator.Constants.IsFirstRun)
                {
                    // The dialog and solution calls need the UI thread, and the idle callback
                    // blocks here until the work is done.
                    this.JoinableTaskFactory.Run(async delegate
                    {
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                        Wizards.ProjectTemplates.SimpleTutorialStartWindow startWindow = new Wizards.ProjectTemplates.SimpleTutorialStartWindow(dte);

                        if (startWindow.ShowDialog(dte) == true)
                        {
                            try
                            {
                                string projname = "SimpleTutorial";

                                // Add new solution that was created in temp directory e.g. SimpleTutorial
                                Solution2 solution2 = dte.Solution as Solution2;
                                string template = solution2.GetProjectTemplate("SimpleTutorial.vstemplate", "CSharp");
                                string tempSolutionPath = Path.GetTempPath();
                                string newSolutionPath = Path.Combine(tempSolutionPath, projname);
                                int i = 0;
                                // A free folder name is chosen by appending a counter, for example
                                // SimpleTutorial, then SimpleTutorial1, then SimpleTutorial2.
                                while (Directory.Exists(newSolutionPath))
                                {
                                    newSolutionPath = Path.Combine(tempSolutionPath, projname + (++i).ToString());
                                }
                                solution2.AddFromTemplate(template, newSolutionPath, projname, true);
                            }
                            catch (Exception ex)
                            {
                                VSMessageBox.Show(ex.Message, "Error", VSMessageBoxButton.OK, VSMessageBoxImage.Error);
                            }
                        }

                        try
                        {
                            // The flag is cleared whether the user accepted or not, so the
                            // tutorial is offered only once.
                            Reegenerator.Constants.IsFirstRun = false;
                        }
                        catch
                        {
                        }
                    });
                }
            }
            catch
            {
            }
        }
        
		/// <summary>
		/// Implements logic to be executed when the app's message loop is idle: checks the first run once, afterwards lets the custom tools do their idle work.
		/// </summary>
		/// <param name="grfidlef"> Flag that indicates what kind of idle processing can occur. </param>
		/// <returns> 1 if more idle time is needed, otherwise 0. </returns>
		int IOleComponent.FDoIdle(uint grfidlef)
		{
			bool bPeriodic = false;

			// A null mgr gives null, which is not equal to 0, so idle work still goes ahead
			// without a component manager.
			if (mgr?.FContinueIdle() != 0)
			{
                if (dte?.Solution != null)
                {
                    // The first idle pass with a solution only checks the first run; custom tool
                    // idle work starts on later passes.
                    if (!firstRunChecked)
                    {
                        firstRunChecked = true;
                        CheckFirstRun(dte);
                    }
                    else if (!string.IsNullOrEmpty(dte.Solution.FullName))
                    {
                        bPeriodic = CustomTool.OnIdle(dte.Solution);
                    }
                }
            }
            
			// Returning 1 asks for further idle time, and only CustomTool.OnIdle can request it.
			if (!bPeriodic)
			{
				return 0;
			}

			return 1;
		}

		/// <summary>
		/// Called by the app eg VS when it is about to dispatch a translated message to the target window.
		/// </summary>
		/// <param name="pMsg"> Message. </param>
		/// <returns> Never used, so returns 0 always. </returns>
		int IOleComponent.FPreTranslateMessage(MSG[] pMsg)
		{
			return 0;
		}

		/// <summary> Queries a termination request. </summary>
		/// <param name="fPromptUser"> True to prompt user. </param>
		/// <returns> Always 1, termination is allowed. </returns>
		int IOleComponent.FQueryTerminate(int fPromptUser)
		{
			return 1;
		}

		/// <summary> Reserved. </summary>
		/// <param name="dwReserved"> Reserved for future. </param>
		/// <param name="message">    The message. </param>
		/// <param name="wParam">     Message parameter. </param>
		/// <param name="lParam">     Message parameter. </param>
		int IOleComponent.FReserved1(uint dwReserved, uint message, IntPtr wParam, IntPtr lParam)
		{
			return 1;
		}

		/// <summary> Gets a window of the component. </summary>
		/// <param name="dwWhich">    Which window. </param>
		/// <param name="dwReserved"> Reserved. </param>
		/// <returns> Always a null pointer. </returns>
		IntPtr IOleComponent.HwndGetWindow(uint dwWhich, uint dwReserved)
		{
			return IntPtr.Zero;
		}

		/// <summary> Raised on active component activation change. </summary>
		/// <param name="pic">             Optional OLE component to activate. </param>
		/// <param name="fSameComponent">  Flag true for when the previously active component is active again. </param>
		/// <param name="pcrinfo">         OLE component info of active component. </param>
		/// <param name="fHostIsActivating">   Flag true if the host is activating. </param>
		/// <param name="pchostinfo">      Host information. </param>
		/// <param name="dwReserved">      Reserved for future use. </param>
		void IOleComponent.OnActivationChange(IOleComponent pic, int fSameComponent, OLECRINFO[] pcrinfo, int fHostIsActivating, OLECHOSTINFO[] pchostinfo, uint dwReserved)
		{
		}

		/// <summary> Raised when VS goes into the foreground (fActive true) or to the background (fActive false). </summary>
		/// <param name="fActive">         True for app going to the foreground. </param>
		/// <param name="dwOtherThreadID"> Other thread ID. </param>
		void IOleComponent.OnAppActivate(int fActive, uint dwOtherThreadID)
		{
		}
        
		/// <summary> Raised for state entry/exit (fEnter). </summary>
		/// <param name="uStateID"> The state id. </param>
		/// <param name="fEnter">   True for state entry. </param>
		void IOleComponent.OnEnterState(uint uStateID, int fEnter)
		{
		}

		/// <summary> Called when the component loses activation. </summary>
		void IOleComponent.OnLoseActivation()
		{
		}

		/// <summary> Called when the component is terminated. </summary>
		void IOleComponent.Terminate()
		{
        }

		/// <summary>
		/// This function is called by Visual Studio before the splash screen is shown to get the resource ID of the bitmap it
		/// will use so it can replace it with a custom one.
		/// </summary>
		/// <remarks>
		/// The value for pIdBmp should be an id resource, not a resource index, and this id should refer to the resources
		/// inside this project;  Visual Studio won't be able to find resources inside your resource DLL.  Instead, it will
		/// simply use your resource ID to search for a bitmap resource with that ID in the registered list of DLLs to find 
		/// the splash bitmap.
		/// </remarks>
		/// <param name="pIdBmp">ID of bitmap resource that is to be displayed on the splash screen</param>
		/// <returns>HRESULT, either S_OK if we provide a splash screen or an error otherwise</returns>
		/// <remarks>This method is called during devenv /Setup</remarks>
		int IVsInstalledProduct.IdBmpSplash(out uint pIdBmp)
		{
			// 300 is a resource id, not an index, and it must exist in this assembly's native
			// resources.
			pIdBmp = Constants.BmpSplashID;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// This function is called by Visual Studio to get the resource ID of the icon we wish to present in the
		/// Help/About dialog.
		/// </summary>
		/// <remarks>
		/// The value for pIdIco should be an id resource, not a resource index, and this id should refer to the resources
		/// inside this project;  Visual Studio won't be able to find resources inside your resource DLL.  Instead, it will
		/// simply use your resource ID to search for a icon resource with that ID in the registered list of DLLs to find 
		/// it.
		/// </remarks>
		/// <param name="pIdIco">ID of icon resource that is to be displayed in the Help/About dialog</param>
		/// <returns>HRESULT, either S_OK if we provide a Help/About icon or an error otherwise</returns>
		/// <remarks>This method is called during devenv /Setup</remarks>
		int IVsInstalledProduct.IdIcoLogoForAboutbox(out uint pIdIco)
		{
			// This must match IconResourceID = 400 on the InstalledProductRegistration attribute.
			pIdIco = Constants.IconID;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// This function is called by Visual Studio to get the official name of the product.
		/// </summary>
		/// <remarks>
		/// If your string contains a '%' character, you must double it since it's formatted and % is an escape character.
		/// This string is cannot be a CLSID, it must be a user recognizable string (e.g. "Visual C#").
		/// </remarks>
		/// <param name="pbstrName">String indicating the official name of the product</param>
		/// <returns>HRESULT, either S_OK if we provide a product description or an error otherwise</returns>
		/// <remarks>This method is called during devenv /Setup</remarks>
		int IVsInstalledProduct.OfficialName(out string pbstrName)
		{
			pbstrName = "Reegenerator";
			return VSConstants.S_OK;
		}

		/// <summary>
		/// This function is called by Visual Studio to get the description of the product.
		/// </summary>
		/// <remarks>
		/// You can make this description as long as you want, and it will provide scroll bars inside the About dialog's
		/// product description text box.
		///</remarks>

		/// <param name="pbstrProductDetails">String containing the product description.</param>
		/// <returns>HRESULT, either S_OK if we provide a product description or an error otherwise</returns>
		/// <remarks>This method is called during devenv /Setup</remarks>
		int IVsInstalledProduct.ProductDetails(out string pbstrProductDetails)
		{
			pbstrProductDetails = "Reegenerator";
			return VSConstants.S_OK;
		}

		/// <summary>
		/// This function is called by Visual Studio to get the Product ID: the assembly version, marked when the product is not registered.
		/// </summary>
		/// <remarks>This method is called during devenv /Setup</remarks>
		int IVsInstalledProduct.ProductID(out string pbstrPID)
		{
            pbstrPID = GetType().Assembly.GetName().Version.ToString();
            if (!CustomTool.IsRegistered)
            {
                pbstrPID = pbstrPID + " - NOT LICENSED FOR COMMERCIAL USE";
            }

            return VSConstants.S_OK;
		}

        #region Nested type: CryptoStreamEx
        /// <summary> Nested CryptoStreamEx class, which overrides Dispose so that the underlying stream can be left open. </summary>
        internal class	CryptoStreamEx
                :	CryptoStream
            {
                #region Private
                /// <summary> Whether the wrapped stream is closed with this stream. </summary>
                private readonly bool isStreamOwner;
                #endregion
                #region Construction
                public CryptoStreamEx(Stream stream, ICryptoTransform transform, CryptoStreamMode mode, bool isStreamOwner)
                        :	base(stream, transform, mode)
                    {
                        this.isStreamOwner = isStreamOwner;
                    }
                #endregion
                #region Dispose
                /// <summary> Normal Dispose mechanism. </summary>
                /// <param name="disposing"> Dispose flag. </param>
                protected override void Dispose(bool disposing)
                {
                    if (!isStreamOwner)
                    {
                        // The final block must be flushed here, because base.Dispose(false) skips
                        // the flush together with the close of the inner stream.
                        if (!base.HasFlushedFinalBlock)
                            base.FlushFinalBlock();
                        // Passing false keeps CryptoStream from closing the wrapped stream.
                        base.Dispose(false);
                    }
                    else
                        base.Dispose(disposing);
                }
                #endregion
            }
        #endregion
        #region Nested type: ELogType
        /// <summary>
        /// Session starts at 1, so GeneratorExecution is 2.
        /// </summary>
        internal enum ELogType
        {
            Session = 1,
            GeneratorExecution
        }
        #endregion

        [DataContract]
        internal class LogSessionData
        {
            [DataMember]
            public Guid SessionId { get; set; }

            [DataMember]
            public string VSVersion { get; set; }

            [DataMember]
            public string RGenVersion { get; set; }

            [DataMember]
            public string IPAddress { get; set; }
        }

        [DataContract]
        internal class LogGeneratorExecutionData
        {
            [DataMember]
            public Guid ExecutionId { get; set; }

            [DataMember]
            public Guid SessionId { get; set; }

            [DataMember]
            public string ProjectItemName { get; set; }

            [DataMember]
            public string AttachedRenderers { get; set; }

            [DataMember]
            public string Trigger { get; set; }

            [DataMember]
            public int Duration { get; set; }

            [DataMember]
            public string Message { get; set; }

            [DataMember]
            public string FullMessage { get; set; }
        }
    }
}
