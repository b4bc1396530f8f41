// Stand-in for Visual Studio (not a rebuild of it): the host verbs that run a template as Visual Studio's Add > New
// Project and Add > New Item do (see Templates.cs), the wizard's dialog answered from the command line
// (DialogAnswers.cs); then they print the files the run added or changed.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public static partial class Program
    {
        private const string AnswersHelp = " Answers fill the wizard's dialog in order: <control>=<value> picks the entry shown as value"
                                         + " (a project by name) or sets a text; a button's text (Next, Finish, Cancel) presses it.";

        [Verb("new-project", "<template> <name> [answer ...]", "Adds a project made from an installed project template (.vstemplate name or path) to the"
              + " solution, in the folder <name> beside the solution, running the template's wizard." + AnswersHelp)]
        private static int NewProjectVerb(Ide ide, string[] args)
        {
            string template = Ide.FindTemplate("ProjectTemplates", args[0]);
            return RunTemplate(ide, args.Skip(2), () => ide.Dte.Solution.AddFromTemplate(template, Path.Combine(ide.Model.Directory, args[1]), args[1], false) != null);
        }

        [Verb("new-item", "<template> <project> <name> [answer ...]", "Adds the items of an installed item template (.vstemplate name or path) to the"
              + " project, the first one named <name>, with the project selected, running the template's wizard." + AnswersHelp)]
        private static int NewItemVerb(Ide ide, string[] args)
        {
            string template = Ide.FindTemplate("ItemTemplates", args[0]);
            ProjectModel project = FindProject(ide, args[1]);
            ide.Selection.Clear();
            ide.Selection.Add(project);
            return RunTemplate(ide, args.Skip(3), () => ide.GetProject(project).ProjectItems.AddFromTemplate(template, args[2]) != null);
        }

        private static int RunTemplate(Ide ide, IEnumerable<string> answers, Func<bool> run)
        {
            string folder = ide.Model.Directory;
            Dictionary<string, DateTime> before = Files(folder);
            bool done;
            using (var user = new DialogAnswers(answers))
            {
                // Unlike Visual Studio, where a user answers the wizard, an exception from the run
                // is replaced by the error that DialogAnswers recorded, if there is one, so that
                // message is reported instead.
                try
                {
                    done = run();
                }
                catch (Exception) when (user.Error != null)
                {
                    throw new InvalidOperationException(user.Error);
                }
            }
            // Visual Studio prints no such list. Here a file counts as changed when its last write
            // time differs from the snapshot taken before the run, and files the run deleted are
            // not listed.
            foreach (var file in Files(folder).Where(f => !before.ContainsKey(f.Key) || before[f.Key] != f.Value))
            {
                Console.WriteLine("{0} {1}", before.ContainsKey(file.Key) ? "changed" : "added", ProjectModel.RelativePath(folder, file.Key));
            }
            Console.WriteLine(done ? "done" : "cancelled");
            return 0;
        }

        private static Dictionary<string, DateTime> Files(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.GetLastWriteTimeUtc);
        }
    }
}
