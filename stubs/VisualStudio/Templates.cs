// Stand-in for Visual Studio (not a rebuild of it): project and item templates. A .vstemplate is found among the
// installed templates (the Templates folder beside the host, where installed extensions put theirs), its files are
// copied with their $parameters$ replaced, and its WizardExtension is created and run through IWizard as Visual
// Studio does: RunStarted with the replacements (Visual Studio's own and the template's CustomParameters),
// ShouldAddProjectItem, ProjectFinishedGenerating or ProjectItemFinishedGenerating, BeforeOpeningFile, RunFinished.
// A WizardCancelledException or WizardBackoutException from RunStarted cancels the run silently; any other exception
// goes to the caller, as Visual Studio reports it as an error.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using EnvDTE;
    using Microsoft.VisualStudio.TemplateWizard;

    public partial class SolutionNode
    {
        /// <summary>
        /// Language is ignored, and the name is looked up among all installed project templates,
        /// whereas Visual Studio's Solution2.GetProjectTemplate searches the templates of the given
        /// language.
        /// </summary>
        public string GetProjectTemplate(string TemplateName, string Language)
        {
            return Ide.FindTemplate("ProjectTemplates", TemplateName);
        }

        /// <summary>
        /// Language is ignored here too, whereas Visual Studio looks up item templates under the
        /// given language.
        /// </summary>
        public string GetProjectItemTemplate(string TemplateName, string Language)
        {
            return Ide.FindTemplate("ItemTemplates", TemplateName);
        }

        /// <summary> Makes a project from a template in the destination folder and adds it to the solution (or to a new one when exclusive). </summary>
        public Project AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive)
        {
            return ide.RunProjectTemplate(FileName, Destination, ProjectName, Exclusive);
        }
    }

    public partial class ProjectItemsNode
    {
        /// <summary> Adds the items of an item template, the first one named <paramref name="Name"/>, in this folder. </summary>
        public ProjectItem AddFromTemplate(string FileName, string Name)
        {
            return ide.RunItemTemplate(FileName, Name, project, parent);
        }
    }

    public partial class Ide
    {
        private static readonly XNamespace TemplateNs = "http://schemas.microsoft.com/developer/vstemplate/2005";

        /// <summary> The replacements of the last template run, as its wizards left them. </summary>
        public Dictionary<string, string> LastReplacements { get; private set; }

        /// <summary> The installed template of this file name (or the .vstemplate at this path). </summary>
        public static string FindTemplate(string kind, string name)
        {
            if (File.Exists(name))
            {
                return Path.GetFullPath(name);
            }
            string folder = Path.Combine(Builder.AssemblyFolder, "Templates", kind);
            string found = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.vstemplate", SearchOption.AllDirectories).FirstOrDefault(f => Path.GetFileName(f).Equals(name, StringComparison.OrdinalIgnoreCase))
                : null;
            if (found == null)
            {
                throw new ArgumentException(string.Format("No installed template {0} in {1}.", name, folder));
            }
            return found;
        }

        public Project RunProjectTemplate(string templatePath, string destination, string projectName, bool exclusive)
        {
            destination = Path.GetFullPath(destination);
            XElement content = LoadTemplate(templatePath);
            Dictionary<string, string> replacements = Replacements(content);
            replacements["$destinationdirectory$"] = destination;
            replacements["$solutiondirectory$"] = exclusive ? destination : Model.Directory;
            replacements["$projectname$"] = projectName;
            replacements["$safeprojectname$"] = SafeName(projectName);
            replacements["$exclusiveproject$"] = exclusive.ToString();
            List<IWizard> wizards = StartWizards(templatePath, replacements, WizardRunKind.AsNewProject);
            if (wizards == null)
            {
                return null;
            }

            XElement projectElement = content.Element(TemplateNs + "Project");
            string projectFile = Path.Combine(destination, Replace((string)projectElement.Attribute("TargetFileName"), replacements)
                                                         ?? projectName + Path.GetExtension((string)projectElement.Attribute("File")));
            var opened = new List<string>();
            var skipped = new List<string>();
            Copy(Path.Combine(Path.GetDirectoryName(templatePath), (string)projectElement.Attribute("File")), projectFile, projectElement, replacements);
            CopyItems(projectElement, Path.GetDirectoryName(templatePath), destination, replacements, wizards, opened, skipped);

            if (exclusive)
            {
                Model = new SolutionModel(Path.Combine(destination, projectName + ".sln"));
            }
            ProjectModel model = Model.AddProject(projectFile);
            foreach (ItemModel item in model.AllItems.Where(i => !i.IsFolder && skipped.Contains(i.FullPath)).ToList())
            {
                model.Remove(item);
            }
            Project project = GetProject(model);
            wizards.ForEach(w => w.ProjectFinishedGenerating(project));
            Finish(wizards, opened.Select(path => model.AllItems.FirstOrDefault(i => i.FullPath == path)));
            return project;
        }

        public ProjectItem RunItemTemplate(string templatePath, string name, ProjectModel project, ItemModel folder)
        {
            XElement content = LoadTemplate(templatePath);
            string directory = folder == null ? project.Directory : folder.FullPath.TrimEnd(Path.DirectorySeparatorChar);
            string folderNamespace = folder == null ? string.Empty : "." + ProjectModel.RelativePath(project.Directory, folder.FullPath).TrimEnd('\\').Replace('\\', '.');
            Dictionary<string, string> replacements = Replacements(content);
            replacements["$projectname$"] = project.Name;
            replacements["$rootnamespace$"] = (project.GetProperty("RootNamespace") ?? SafeName(project.Name)) + folderNamespace;
            replacements["$itemname$"] = replacements["$rootname$"] = name;
            replacements["$fileinputname$"] = Path.GetFileNameWithoutExtension(name);
            replacements["$fileinputextension$"] = Path.GetExtension(name);
            replacements["$safeitemname$"] = replacements["$safeitemrootname$"] = SafeName(Path.GetFileNameWithoutExtension(name));
            List<IWizard> wizards = StartWizards(templatePath, replacements, WizardRunKind.AsNewItem);
            if (wizards == null)
            {
                return null;
            }

            var opened = new List<string>();
            List<string> added = CopyItems(content, Path.GetDirectoryName(templatePath), directory, replacements, wizards, opened, new List<string>(), name);
            List<ItemModel> items = added.Select(path => project.AddFile(path, folder)).ToList();
            foreach (ItemModel item in items)
            {
                wizards.ForEach(w => w.ProjectItemFinishedGenerating(GetProjectItem(item)));
            }
            Finish(wizards, opened.Select(path => items.FirstOrDefault(i => i.FullPath == path)));
            return items.Count == 0 ? null : GetProjectItem(items[0]);
        }

        private static XElement LoadTemplate(string templatePath)
        {
            return XDocument.Load(templatePath).Root.Element(TemplateNs + "TemplateContent");
        }

        /// <summary> The replacements Visual Studio gives every template, and the template's CustomParameters. </summary>
        private static Dictionary<string, string> Replacements(XElement content)
        {
            var replacements = new Dictionary<string, string>();
            for (int i = 1; i <= 10; i++)
            {
                replacements["$guid" + i + "$"] = Guid.NewGuid().ToString("D");
            }
            replacements["$time$"] = DateTime.Now.ToString();
            replacements["$year$"] = DateTime.Now.Year.ToString();
            replacements["$username$"] = Environment.UserName;
            replacements["$userdomain$"] = Environment.UserDomainName;
            replacements["$machinename$"] = Environment.MachineName;
            replacements["$clrversion$"] = Environment.Version.ToString();
            // These values are fixed in this stub, whereas Visual Studio takes
            // $registeredorganization$ from the machine's registered organization and
            // $targetframeworkversion$ from the framework chosen for the new project.
            replacements["$registeredorganization$"] = string.Empty;
            replacements["$targetframeworkversion$"] = "4.8";
            replacements["$runsilent$"] = "False";
            replacements["$installpath$"] = Builder.AssemblyFolder;
            foreach (XElement parameter in content.Elements(TemplateNs + "CustomParameters").Elements(TemplateNs + "CustomParameter"))
            {
                replacements[(string)parameter.Attribute("Name")] = (string)parameter.Attribute("Value");
            }
            return replacements;
        }

        /// <summary> Creates the template's wizards and runs RunStarted; null when one cancels. </summary>
        private List<IWizard> StartWizards(string templatePath, Dictionary<string, string> replacements, WizardRunKind runKind)
        {
            var wizards = new List<IWizard>();
            foreach (XElement extension in XDocument.Load(templatePath).Root.Elements(TemplateNs + "WizardExtension"))
            {
                Assembly assembly = Assembly.Load(extension.Element(TemplateNs + "Assembly").Value.Trim());
                wizards.Add((IWizard)Activator.CreateInstance(assembly.GetType(extension.Element(TemplateNs + "FullClassName").Value.Trim(), true)));
            }
            LastReplacements = replacements;
            try
            {
                wizards.ForEach(w => w.RunStarted(Dte, replacements, runKind, new object[] { templatePath }));
            }
            catch (Exception ex) when (ex is WizardCancelledException || ex is WizardBackoutException)
            {
                return null;
            }
            return wizards;
        }

        /// <summary> Copies the ProjectItems (in Folders too) below an element; gives the files copied. </summary>
        private static List<string> CopyItems(XElement parent, string source, string target, Dictionary<string, string> replacements, List<IWizard> wizards,
                                              List<string> opened, List<string> skipped, string firstName = null)
        {
            var copied = new List<string>();
            foreach (XElement element in parent.Elements())
            {
                if (element.Name == TemplateNs + "Folder")
                {
                    string folder = Replace((string)element.Attribute("TargetFolderName"), replacements) ?? (string)element.Attribute("Name");
                    copied.AddRange(CopyItems(element, Path.Combine(source, (string)element.Attribute("Name")), Path.Combine(target, folder), replacements, wizards, opened, skipped));
                }
                else if (element.Name == TemplateNs + "ProjectItem")
                {
                    string name = Replace((string)element.Attribute("TargetFileName"), replacements) ?? (firstName != null && copied.Count == 0 ? firstName : element.Value.Trim());
                    string path = Path.GetFullPath(Path.Combine(target, name.Replace('\\', Path.DirectorySeparatorChar)));
                    if (!wizards.All(w => w.ShouldAddProjectItem(path)))
                    {
                        skipped.Add(path);
                        continue;
                    }
                    Copy(Path.Combine(source, element.Value.Trim()), path, element, replacements);
                    copied.Add(path);
                    if ((string)element.Attribute("OpenInEditor") == "true")
                    {
                        opened.Add(path);
                    }
                }
            }
            return copied;
        }

        private static void Copy(string source, string target, XElement element, Dictionary<string, string> replacements)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            string text = File.ReadAllText(source.Replace('\\', Path.DirectorySeparatorChar));
            File.WriteAllText(target, (string)element.Attribute("ReplaceParameters") == "true" ? Replace(text, replacements) : text);
        }

        private void Finish(List<IWizard> wizards, IEnumerable<ItemModel> opened)
        {
            foreach (ItemModel item in opened.Where(i => i != null))
            {
                wizards.ForEach(w => w.BeforeOpeningFile(GetProjectItem(item)));
                OpenDocument(item.FullPath);
            }
            wizards.ForEach(w => w.RunFinished());
        }

        private static string Replace(string text, Dictionary<string, string> replacements)
        {
            return text == null ? null : Regex.Replace(text, @"\$\w+\$", m =>
            {
                string value;
                return replacements.TryGetValue(m.Value, out value) ? value : m.Value;
            });
        }

        private static string SafeName(string name)
        {
            string safe = Regex.Replace(name, @"[^\w.]", "_");
            return char.IsDigit(safe[0]) ? "_" + safe : safe;
        }
    }
}
