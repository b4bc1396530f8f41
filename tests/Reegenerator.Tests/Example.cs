namespace Reegenerator.Tests
{
    using System;
    using System.IO;
    using VisualStudio;

    /// <summary> A fresh copy of the README's example solution, opened in the Visual Studio stand-in. </summary>
    internal static class Example
    {
        internal static string SourceDirectory
        {
            get
            {
                string directory = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(directory, "example")))
                {
                    directory = Path.GetDirectoryName(directory);
                }
                return Path.Combine(directory, "example");
            }
        }

        /// <summary> Copies the example to a new temporary folder and opens its solution. </summary>
        internal static Ide Open()
        {
            string target = Path.Combine(Path.GetTempPath(), "rgen-" + Guid.NewGuid().ToString("N"));
            Copy(SourceDirectory, target);
            return Load(new Ide(Path.Combine(target, "SimpleTutorial.sln")));
        }

        /// <summary> Opens the same solution again from disk. </summary>
        internal static Ide Reopen(Ide ide)
        {
            return Load(new Ide(ide.Model.FullName));
        }

        /// <summary> Loads the package into the stand-in, as the host program does. </summary>
        private static Ide Load(Ide ide)
        {
            WpfTypes.Install();
            ide.LoadPackage(typeof(Jalrovel.Reegenerator.VsPackage.VsPackage));
            return ide;
        }

        /// <summary> The item at a path relative to the solution folder. </summary>
        internal static ItemModel Item(Ide ide, string path)
        {
            return ide.Model.FindItem(Path.Combine(ide.Model.Directory, path));
        }

        /// <summary> The wrapper of the item at a path relative to the solution folder. </summary>
        internal static Jalrovel.Reegenerator.Wrappers.ProjectItem Wrapper(Ide ide, string path)
        {
            return Jalrovel.Reegenerator.Wrappers.ProjectItem.FromPath(ide.Dte.Solution, Path.Combine(ide.Model.Directory, path));
        }

        private static void Copy(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string directory in Directory.GetDirectories(source))
            {
                string name = Path.GetFileName(directory);
                if (name != "bin" && name != "obj")
                {
                    Copy(directory, Path.Combine(target, name));
                }
            }
        }
    }
}
