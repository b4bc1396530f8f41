namespace Jalrovel.Reegenerator.VsPackage.UI
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary> The standalone help: the .chm file installed with Reegenerator. </summary>
    internal static class MenuCommandStandaloneHelp
    {
        internal static string GetPath()
        {
            return Path.Combine(Jalrovel.Reegenerator.Constants.ReegeneratorDir, "Reegenerator.chm");
        }
    }

    /// <summary> The integrated help: the help content installed with Reegenerator, set up with the Help Library Manager. </summary>
    internal static class MenuCommandInstallIntegratedHelp
    {
        /// <summary> The help content's setup file; the same for every Visual Studio. </summary>
        internal static string GetPath(EnvDTE.DTE dte)
        {
            return Path.Combine(Jalrovel.Reegenerator.Constants.ReegeneratorDir, "helpcontentsetup.msha");
        }

        /// <summary> Installs the help content through the Help Library Manager and waits for it. </summary>
        internal static void InstallIntegratedHelp(EnvDTE.DTE dte, string cabFile)
        {
            string manager = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft Help Viewer", "v1.0", "HelpLibManager.exe");
            if (!File.Exists(manager))
            {
                throw new FileNotFoundException("The Help Library Manager is not installed.", manager);
            }
            Process.Start(new ProcessStartInfo(manager, string.Format("/product VS /version 100 /locale en-us /sourceMedia \"{0}\"", cabFile))).WaitForExit();
        }
    }
}
