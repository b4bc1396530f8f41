namespace Jalrovel.Reegenerator.Generators.Template
{
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using Jalrovel.Reegenerator.Language;
    using VSLangProj;

    /// <summary>
    /// The template custom tool: turns an .rgt template into the generated half of its renderer class
    /// (T.Designer.cs or .vb). Syntax errors are reported at their line and column, and then no code is written.
    /// </summary>
    [ComVisible(true)]
    public class CustomTool : Generators.CustomTool
    {
        protected override string GetDefaultExtension()
        {
            return ProjectItem.Project.DefaultDesignerExtension;
        }

        protected override byte[] GenerateCode(string inputFileContent)
        {
            Script script = Script.FromTemplate(inputFileContent);
            if (script.AllErrors.Count > 0)
            {
                foreach (SyntaxError error in script.AllErrors)
                {
                    int line, column;
                    script.AnLex.GetLineIndexOfPosition(error.Position, out line, out column);
                    GeneratorError(false, error.Message, line, column);
                }
                return null;
            }

            Wrappers.ProjectItem item = ProjectItem;
            AddReferences(item, script);
            string code = script.AssembleScript(item, typeof(RenderResults));
            return Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(code)).ToArray();
        }

        /// <summary> Makes the project reference the assemblies the template's Reference directives name. </summary>
        private static void AddReferences(Wrappers.ProjectItem item, Script script)
        {
            var project = item.Project.DteObject.Object as VSProject;
            if (project == null)
            {
                return;
            }
            foreach (string assembly in script.ReferenceDirectives.Keys)
            {
                string name = assembly.EndsWith(".dll", System.StringComparison.OrdinalIgnoreCase)
                    ? System.IO.Path.GetFileNameWithoutExtension(assembly)
                    : new System.Reflection.AssemblyName(assembly).Name;
                if (project.References.Find(name) == null)
                {
                    project.References.Add(assembly.Contains("$(") ? item.ExpandPath(assembly) : assembly);
                }
            }
        }
    }
}
