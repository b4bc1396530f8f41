/*
 * Setup installer hook that runs external tools during installation. Commit first clears earlier
 * state by resetting the templates and uninstalling help, then installs help. Uninstall and
 * Rollback only clear. Paths come from Context.Parameters, and each tool is awaited before the
 * next starts, so the steps run strictly in order.
 */
using System.Configuration.Install;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System;
using System.Windows.Forms;

namespace Jalrovel.Reegenerator.VsPackage
{
   [DesignerCategory("code")]
   [RunInstaller(true)]
   public class ResetVS : Installer
   {
      public override void Commit(IDictionary savedState)
      {
         base.Commit(savedState);
         // Clearing runs before InstallHelp, so the help uninstall command never follows the fresh
         // install.
         DoUninstall();
         InstallHelp();
      }

      public override void Uninstall(IDictionary savedState)
      {
         base.Uninstall(savedState);
         DoUninstall();
      }

      public override void Rollback(IDictionary savedState)
      {
         base.Rollback(savedState);
         DoUninstall();
      }

      private void DoUninstall()
      {
         Reset();
         UninstallHelp();
      }

      private void Reset()
      {
         try
         {
            string vsPath = Context.Parameters["VSPATH"];
            // Doubled backslashes from the setup parameter are collapsed, so C:\\VS\\ becomes
            // C:\VS\.
            vsPath = vsPath.Replace(@"\\", @"\");
            if(string.IsNullOrEmpty(vsPath))
               return;
            vsPath = Path.Combine(vsPath, "devenv.exe");
            using Process proc = new Process();
            // devenv /installvstemplates is started without a window and awaited, and any failure
            // in this method is swallowed so setup continues.
            proc.StartInfo = new ProcessStartInfo(vsPath, "/installvstemplates");
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
            proc.StartInfo.CreateNoWindow = true;
            proc.Start();
            proc.WaitForExit();
         }
         catch { }
      }

      private void InstallHelp()
      {
         string outputPath = Context.Parameters["TARGETDIR"];
         if(string.IsNullOrEmpty(outputPath))
            return;
         outputPath = outputPath.Replace(@"\\", @"\");
         if(string.IsNullOrEmpty(outputPath))
            return;

         // This parameter is optional. With HELPLIBMGRLIB set to D:\\Lib the suffix becomes
         // /content "D:\Lib", and an unset or empty value adds no suffix.
         string contentArg = Context.Parameters["HELPLIBMGRLIB"] ?? string.Empty;

         if(contentArg.Length > 0)
            contentArg = string.Format(" /content \"{0}\"", contentArg.Replace(@"\\", @"\"));

         // The source media file is looked for in TARGETDIR, and without TARGETDIR no help is
         // installed at all.
         RunHelpManager(string.Format("/product VS /version 100 /locale en-us /sourceMedia \"{0}\"{1}",
            Path.Combine(outputPath, "helpcontentsetup.msha"), contentArg));
      }
      private void UninstallHelp()
      {
         RunHelpManager("/product VS /version 100 /locale en-us /silent /uninstall /vendor \"Jalrovel Limited\" /productName Reegenerator /mediaBookList Reegenerator");
      }

      private void RunHelpManager(string commandLine)
      {
         try
         {
            string helpLibManagerDir = Context.Parameters["HELPLIBMGR"];
            if(string.IsNullOrEmpty(helpLibManagerDir))
            {
               return;
            }
            // For example, C:\\Program Files (x86)\\Help becomes C:\Program Files\Help, so the
            // executable is looked up under the folder without the x86 suffix.
            helpLibManagerDir = helpLibManagerDir.Replace(@"\\", @"\").Replace(" (x86)", string.Empty);
            using Process proc = new Process();
            proc.StartInfo = new ProcessStartInfo(Path.Combine(helpLibManagerDir, "HelpLibManager.exe"), commandLine);
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            proc.Start();
            proc.WaitForExit();
         }
         catch(Exception e)
         {
            // Unlike in Reset, failures here are reported to the user but not rethrown, so the
            // installer step still completes.
            System.Windows.Forms.MessageBox.Show("HelpLibManager execution error: " + e.Message);

         }
      }
   }
}
