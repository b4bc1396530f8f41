// Stand-in for Visual Studio (not a rebuild of it): the package's menu commands, made and sited as the package's
// start (InitializeAsync, which can't run under Mono) would make them: the package's own command list, each command
// given the DTE that its AddToVisualStudioAsync would fetch; and the host verb that clicks one as a user would.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Microsoft.VisualStudio.Shell;

    public partial class Ide
    {
        /// <summary> The package's menu commands, as its start makes and adds them. </summary>
        public List<OleMenuCommand> CreateMenuCommands()
        {
            var commands = ((IEnumerable<object>)Package.GetType().GetMethod("CreateMenuCommands", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Package, null))
                .Cast<OleMenuCommand>().ToList();
            foreach (OleMenuCommand command in commands)
            {
                FieldInfo dte = command.GetType().BaseType == null ? null : FindField(command.GetType(), "dte");
                dte?.SetValue(command, Dte);
            }
            return commands;
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary> Clicks a command as the menu does: its status is queried, and only a visible, enabled command runs. </summary>
        public bool Click(OleMenuCommand command)
        {
            int status = command.OleStatus;
            if (!command.Visible || !command.Enabled)
            {
                return false;
            }
            command.Invoke();
            return true;
        }
    }

    public static partial class Program
    {
        [Verb("command", "<id> [<item or project> ...] [--open <file>[:<line>:<column>[:<line>:<column>]]] [--answer <answer> ...]",
              "Selects the items (paths relative to the solution folder) or projects (names) in Solution Explorer, or opens a file with the caret"
              + " (and selection) given, then clicks the package's menu command with this id (0x... or decimal) as a user would. Answers fill the"
              + " dialogs it opens (a button's text presses it); a message box left unanswered is printed and closed. Prints the files that changed.")]
        private static int CommandVerb(Ide ide, string[] args)
        {
            int id = args[0].StartsWith("0x") ? int.Parse(args[0].Substring(2), NumberStyles.HexNumber) : int.Parse(args[0]);
            var answers = new List<string>();
            ide.Selection.Clear();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--answer")
                {
                    answers.Add(args[++i]);
                }
                else if (args[i] == "--open")
                {
                    string[] parts = args[++i].Split(':');
                    DocumentModel document = ide.OpenDocument(Path.Combine(ide.Model.Directory, parts[0]));
                    if (parts.Length >= 3)
                    {
                        document.Anchor = document.Active = document.OffsetOf(int.Parse(parts[1]), int.Parse(parts[2]));
                    }
                    if (parts.Length >= 5)
                    {
                        document.Active = document.OffsetOf(int.Parse(parts[3]), int.Parse(parts[4]));
                    }
                }
                else
                {
                    ide.Selection.Add(ide.Model.Projects.Any(p => p.Name == args[i]) ? (object)FindProject(ide, args[i]) : FindItem(ide, args[i]));
                }
            }

            // The command is matched on its ID alone; Visual Studio identifies a command by its
            // command-set Guid together with its ID, so if two of the package's commands share an
            // ID in different sets, this picks whichever comes first in the package's list.
            OleMenuCommand command = ide.CreateMenuCommands().FirstOrDefault(c => c.CommandID.ID == id);
            if (command == null)
            {
                throw new ArgumentException(string.Format("The package has no command 0x{0:x}.", id));
            }
            string folder = ide.Model.Directory;
            Dictionary<string, DateTime> before = Files(folder);
            bool clicked;
            using (var user = new DialogAnswers(answers, true))
            {
                clicked = ide.Click(command);
                foreach (string dialog in user.Seen)
                {
                    Console.WriteLine("dialog: " + dialog);
                }
            }
            Dictionary<string, DateTime> after = Files(folder);
            foreach (var file in after.Where(f => !before.ContainsKey(f.Key) || before[f.Key] != f.Value))
            {
                Console.WriteLine("{0} {1}", before.ContainsKey(file.Key) ? "changed" : "added", ProjectModel.RelativePath(folder, file.Key));
            }
            foreach (string file in before.Keys.Where(f => !after.ContainsKey(f)))
            {
                Console.WriteLine("deleted {0}", ProjectModel.RelativePath(folder, file));
            }
            foreach (DocumentModel document in ide.OpenDocuments.Where(d => !d.Saved))
            {
                Console.WriteLine("edited {0}:{1}{2}", ProjectModel.RelativePath(folder, document.FullName), Environment.NewLine, document.Text);
            }
            foreach (string window in ide.ActivatedWindows)
            {
                Console.WriteLine("activated {0}", window.StartsWith(folder) ? ProjectModel.RelativePath(folder, window) : window);
            }
            Console.WriteLine(clicked ? "done" : "the command is not available for this selection");
            return clicked ? 0 : 1;
        }
    }
}
