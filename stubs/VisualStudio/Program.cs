// Stand-in for Visual Studio (not a rebuild of it): the host program. It opens a solution in the stand-in, loads
// the package as Visual Studio would, and runs one verb: each verb does what Visual Studio does for one kind of job
// (build a project, run a custom tool, ...) by handing the project's own classes the stand-in, then prints what
// changed. It holds no job logic.
namespace VisualStudio
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    /// <summary> Names a host verb: its name, its arguments and what it does. </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class VerbAttribute : Attribute
    {
        public VerbAttribute(string name, string arguments, string help)
        {
            Name = name;
            Arguments = arguments;
            Help = help;
        }

        public string Name { get; private set; }

        public string Arguments { get; private set; }

        public string Help { get; private set; }
    }

    public static partial class Program
    {
        public static int Main(string[] args)
        {
            var verbs = typeof(Program).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => new { Method = m, Verb = m.GetCustomAttribute<VerbAttribute>() })
                .Where(v => v.Verb != null).ToList();
            var verb = args.Length >= 2 ? verbs.FirstOrDefault(v => v.Verb.Name == args[1]) : null;
            if (verb == null)
            {
                Console.Error.WriteLine("usage: VisualStudio.exe <solution.sln> <verb> [arguments]");
                foreach (var v in verbs)
                {
                    Console.Error.WriteLine("  {0} {1}\n      {2}", v.Verb.Name, v.Verb.Arguments, v.Verb.Help);
                }
                return 2;
            }

            try
            {
                WpfTypes.Install();
                var ide = new Ide(args[0]);
                ide.Output.Echo = true;
                LoadPackage(ide);
                return (int)verb.Method.Invoke(null, new object[] { ide, args.Skip(2).ToArray() });
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                Console.Error.WriteLine("error: " + ex.Message);
                return 1;
            }
        }

        /// <summary> Loads the package from the host's folder, when it is there, and registers what it declares. </summary>
        private static void LoadPackage(Ide ide)
        {
            string path = Path.Combine(Builder.AssemblyFolder, "Jalrovel.Reegenerator.VsPackage.dll");
            if (File.Exists(path))
            {
                Type package = Assembly.LoadFrom(path).GetType("Jalrovel.Reegenerator.VsPackage.VsPackage", false);
                if (package != null)
                {
                    ide.LoadPackage(package);
                }
            }
        }

        /// <summary> The project given by name, unique name or path. </summary>
        internal static ProjectModel FindProject(Ide ide, string name)
        {
            ProjectModel project = ide.Model.Projects.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)
                                                                        || p.UniqueName.Equals(name, StringComparison.OrdinalIgnoreCase)
                                                                        || p.FullName == Path.GetFullPath(name));
            if (project == null)
            {
                throw new ArgumentException(string.Format("The solution has no project {0}.", name));
            }
            return project;
        }

        /// <summary> The item at this path (relative to the solution folder, or full). </summary>
        internal static ItemModel FindItem(Ide ide, string path)
        {
            ItemModel item = ide.Model.FindItem(Path.IsPathRooted(path) ? path : Path.Combine(ide.Model.Directory, path));
            if (item == null)
            {
                throw new ArgumentException(string.Format("The solution has no item {0}.", path));
            }
            return item;
        }

        [Verb("run-custom-tool", "<item path>", "Runs the item's custom tool as Visual Studio's Run Custom Tool does, and prints its output file or errors.")]
        private static int RunCustomToolVerb(Ide ide, string[] args)
        {
            ItemModel item = FindItem(ide, args[0]);
            bool succeeded = ide.RunCustomTool(item);
            foreach (ErrorEntry error in ide.Errors)
            {
                Console.WriteLine(error);
            }
            return succeeded ? 0 : 1;
        }

        [Verb("about", "", "Prints what the package tells Visual Studio's About box (IVsInstalledProduct).")]
        private static int AboutVerb(Ide ide, string[] args)
        {
            var product = (Microsoft.VisualStudio.Shell.Interop.IVsInstalledProduct)ide.Package;
            string name, details, id;
            product.OfficialName(out name);
            product.ProductDetails(out details);
            product.ProductID(out id);
            Console.WriteLine("Name: {0}\nDetails: {1}\nProduct ID: {2}", name, details, id);
            return 0;
        }

        [Verb("build", "<project>", "Builds the project as the package does (Wrappers.Project.Build) and prints the built assembly's path.")]
        private static int BuildVerb(Ide ide, string[] args)
        {
            var project = Jalrovel.Reegenerator.Wrappers.Project.FromProject(ide.GetProject(FindProject(ide, args[0])));
            Console.WriteLine(project.Build());
            return 0;
        }
    }
}
