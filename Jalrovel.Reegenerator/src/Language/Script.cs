namespace Jalrovel.Reegenerator.Language
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// A parsed template (.rgt): the root of the element tree, with its directives, methods and syntax errors,
    /// and the generator of the renderer class it describes (<see cref="AssembleScript"/>).
    /// </summary>
    public sealed class Script : Element
    {
        private const string RendererNamespace = "Jalrovel.Reegenerator.Generators.";

        private Script(string text)
        {
            Text = text;
            AnLex = new AnLex(text);
            SetSpan(0, text.Length);
        }

        public delegate void ElementReplaceHandler(ElementReplaceEventArgs eventArgs);

        /// <summary> Raised by <see cref="AssembleScript"/> with where each code block landed in the generated code. </summary>
        public event ElementReplaceHandler ReplaceHandler;

        /// <summary> The first Template directive; null when there is none. </summary>
        public Template TemplateDirective { get; internal set; }

        public List<Import> ImportDirectives { get; } = new List<Import>();

        /// <summary> The Reference directives by assembly (the custom tool makes the project reference them). </summary>
        public IDictionary<string, Reference> ReferenceDirectives { get; } = new Dictionary<string, Reference>(StringComparer.OrdinalIgnoreCase);

        /// <summary> The Include directives by path, relative to the template's folder. </summary>
        public IDictionary<string, Include> IncludeDirectives { get; } = new Dictionary<string, Include>(StringComparer.OrdinalIgnoreCase);

        /// <summary> The template text before the methods; null when there is none. </summary>
        public RenderMethod RenderMethod { get; internal set; }

        /// <summary> The render method (first, when there is one) and the Method directives, in text order. </summary>
        public List<MethodBase> Methods { get; } = new List<MethodBase>();

        public List<SyntaxError> AllErrors { get; } = new List<SyntaxError>();

        /// <summary> The Language of the Template directive ("C#" or "VB" as written); null when missing. </summary>
        public string Language
        {
            get { return TemplateDirective == null ? null : TemplateDirective.Language; }
        }

        public AnLex AnLex { get; private set; }

        internal string Text { get; private set; }

        /// <summary> Parses a template. Never throws: faults in the text become <see cref="AllErrors"/>. </summary>
        public static Script FromTemplate(string template)
        {
            var script = new Script(template ?? string.Empty);
            try
            {
                new Parser(script, script.Text).Parse();
            }
            catch (Exception e)
            {
                script = new Script(script.Text);
                script.AllErrors.Add(new SyntaxError("The template could not be parsed: " + e.Message, 0, 0));
            }
            return script;
        }

        /// <summary>
        /// Generates the designer half of the renderer class in the template's language. Its namespace is the
        /// project's default namespace followed by the item's folders below the project folder. Included
        /// templates (paths relative to the item's folder) are merged in. Raises <see cref="ReplaceHandler"/>.
        /// </summary>
        public string AssembleScript(Wrappers.ProjectItem item, Type renderReturnType)
        {
            var scripts = new List<Script> { this };
            CollectIncludes(item.Directory, scripts, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
            var replaces = new List<ElementReplaceEventArgs.ElementReplace>();
            string code = Generate(item.Namespace, Language, renderReturnType, scripts, replaces);
            ReplaceHandler?.Invoke(new ElementReplaceEventArgs(replaces));
            return code;
        }

        internal static bool IsCSharp(string language)
        {
            return string.Equals(language, "C#", StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsVisualBasic(string language)
        {
            return string.Equals(language, "VB", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary> Adds the templates that <paramref name="directory"/>'s Include directives name, each once. </summary>
        private void CollectIncludes(string directory, List<Script> scripts, HashSet<string> seen)
        {
            foreach (string path in IncludeDirectives.Keys)
            {
                string fullPath = Path.Combine(directory, path.Replace('\\', Path.DirectorySeparatorChar));
                if (!seen.Add(Path.GetFullPath(fullPath)))
                {
                    continue;
                }
                if (!File.Exists(fullPath))
                {
                    throw new FileNotFoundException("The included template was not found: " + fullPath, fullPath);
                }
                var included = FromTemplate(File.ReadAllText(fullPath));
                scripts.Add(included);
                included.CollectIncludes(Path.GetDirectoryName(fullPath), scripts, seen);
            }
        }

        /// <summary>
        /// Writes the renderer class: <paramref name="scripts"/>[0] is this template, the others the included
        /// ones, whose imports and methods join and whose render text comes first. Records in
        /// <paramref name="replaces"/> where this template's code blocks land.
        /// </summary>
        private string Generate(string ns, string language, Type renderReturnType, List<Script> scripts, List<ElementReplaceEventArgs.ElementReplace> replaces)
        {
            bool vb = IsVisualBasic(language);
            var code = new StringBuilder();
            string indent = string.Empty;
            var imports = scripts.SelectMany(s => s.ImportDirectives).Select(i => i.AttributeValue("Namespace"))
                .Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).Distinct().ToList();

            if (vb)
            {
                // Imports must open a VB file; "Global." keeps the namespace clear of the project's root namespace.
                imports.ForEach(n => code.Append("Imports ").Append(n).Append("\r\n"));
                if (ns.Length > 0)
                {
                    code.Append(imports.Count > 0 ? "\r\n" : string.Empty).Append("Namespace Global.").Append(ns).Append("\r\n");
                    indent = "    ";
                }
            }
            else
            {
                if (ns.Length > 0)
                {
                    code.Append("namespace ").Append(ns).Append("\r\n{\r\n");
                    indent = "    ";
                }
                imports.ForEach(n => code.Append(indent).Append("using ").Append(n).Append(";\r\n"));
                code.Append(imports.Count > 0 ? "\r\n" : string.Empty);
            }

            string global = vb ? "Global." : "global::";
            string parent = TemplateValue("ParentClass") ?? global + RendererNamespace + "CodeRenderer";
            string className = TemplateValue("ClassName") ?? "Renderer";
            var settings = new List<string>();
            foreach (string name in new[] { "DisplayName", "Description", "DefaultExtension", "HideInDialog", "RequiresGlobalServices" })
            {
                string value = TemplateValue(name);
                if (value != null)
                {
                    bool flag = name == "HideInDialog" || name == "RequiresGlobalServices";
                    bool on = "true".Equals(value, StringComparison.OrdinalIgnoreCase);
                    string literal = !flag ? Literal(value, vb) : vb ? (on ? "True" : "False") : (on ? "true" : "false");
                    settings.Add(name + (vb ? ":=" : " = ") + literal);
                }
            }
            string attribute = global + RendererNamespace + "CodeRendererAttribute(" + string.Join(", ", settings) + ")";
            if (vb)
            {
                code.Append(indent).Append('<').Append(attribute).Append("> _\r\n");
                code.Append(indent).Append("Partial Public Class ").Append(className).Append("\r\n");
                code.Append(indent).Append("    Inherits ").Append(parent).Append("\r\n\r\n");
            }
            else
            {
                code.Append(indent).Append('[').Append(attribute).Append("]\r\n");
                code.Append(indent).Append("public partial class ").Append(className).Append(" : ").Append(parent).Append("\r\n");
                code.Append(indent).Append("{\r\n");
            }

            string member = indent + "    ";
            string returnType = global + renderReturnType.FullName.Replace('+', '.');
            code.Append(member).Append(vb ? "Public Overrides Function Render() As " + returnType : "public override " + returnType + " Render()").Append("\r\n");
            code.Append(vb ? string.Empty : member + "{\r\n");
            foreach (Script script in scripts.Skip(1).Concat(new[] { this }).Where(s => s.RenderMethod != null))
            {
                script.WriteBody(code, script.RenderMethod, member + "    ", vb ? "Me.Output" : "this.Output", vb, script == this ? replaces : null);
            }
            code.Append(member).Append(vb ? "    Return Me.GetResults()\r\n" + member + "End Function\r\n" : "    return this.GetResults();\r\n" + member + "}\r\n");

            foreach (Script script in scripts)
            {
                foreach (Method method in script.Methods.OfType<Method>().Where(m => m.Name != null))
                {
                    code.Append("\r\n").Append(member).Append(script.Signature(method, vb)).Append("\r\n").Append(vb ? string.Empty : member + "{\r\n");
                    bool ownOutput = "true".Equals(method.AttributeValue("DefineOutputParameter"), StringComparison.OrdinalIgnoreCase);
                    string writer = ownOutput ? "output" : vb ? "Me.Output" : "this.Output";
                    script.WriteBody(code, method, member + "    ", writer, vb, script == this ? replaces : null);
                    if ("true".Equals(method.AttributeValue("EndsWithNewLine"), StringComparison.OrdinalIgnoreCase))
                    {
                        code.Append(member).Append("    ").Append(writer).Append(vb ? ".WriteLine()\r\n" : ".WriteLine();\r\n");
                    }
                    code.Append(member).Append(vb ? (IsFunction(method) ? "End Function" : "End Sub") : "}").Append("\r\n");
                }
            }

            code.Append(indent).Append(vb ? "End Class\r\n" : "}\r\n");
            if (ns.Length > 0)
            {
                code.Append(vb ? "End Namespace\r\n" : "}\r\n");
            }
            return code.ToString();
        }

        /// <summary> The header of a method: its return type (none: void), optional output writer and parameters. </summary>
        private string Signature(Method method, bool vb)
        {
            var parameters = method.Parameters.Children.OfType<MethodParameter>()
                .Where(p => p.AttributeValue("Name") != null && p.AttributeValue("Type") != null)
                .Select(p => vb ? "ByVal " + p.AttributeValue("Name") + " As " + p.AttributeValue("Type") : p.AttributeValue("Type") + " " + p.AttributeValue("Name"))
                .ToList();
            if ("true".Equals(method.AttributeValue("DefineOutputParameter"), StringComparison.OrdinalIgnoreCase))
            {
                parameters.Insert(0, vb ? "ByVal output As Global.System.IO.TextWriter" : "global::System.IO.TextWriter output");
            }
            string list = "(" + string.Join(", ", parameters) + ")";
            string returnType = method.AttributeValue("ReturnType");
            if (vb)
            {
                return IsFunction(method) ? "Public Function " + method.Name + list + " As " + returnType : "Public Sub " + method.Name + list;
            }
            return "public " + (string.IsNullOrWhiteSpace(returnType) ? "void" : returnType) + " " + method.Name + list;
        }

        private static bool IsFunction(Method method)
        {
            string returnType = method.AttributeValue("ReturnType");
            return !string.IsNullOrWhiteSpace(returnType) && !returnType.Trim().Equals("Void", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the statements of a method body: text as Write("..."), expressions as Write(expression), code
        /// as it stands. Records each code span when <paramref name="replaces"/> is given.
        /// </summary>
        private void WriteBody(StringBuilder code, Element body, string indent, string writer, bool vb, List<ElementReplaceEventArgs.ElementReplace> replaces)
        {
            foreach (Element element in body.Children)
            {
                if (element is BodyScript)
                {
                    Atom atom = element.Atoms[0];
                    code.Append(indent).Append(writer).Append(".Write(").Append(Literal(Text.Substring(atom.Position, atom.Length), vb)).Append(vb ? ")\r\n" : ");\r\n");
                }
                else if (element is Code || element is CodeExpression)
                {
                    bool expression = element is CodeExpression;
                    code.Append(indent).Append(expression ? writer + ".Write(" : string.Empty);
                    Atom opener = element.Atoms[0], last = element.Atoms[element.Atoms.Count - 1];
                    int start = opener.Position + opener.Length;
                    int end = element.Atoms.Count > 1 && last.ColorFamily == ColorFamily.DirectiveMarker ? last.Position : element.End;
                    var replace = new ElementReplaceEventArgs.ElementReplace { StartPosition1 = start, EndPosition1 = end, StartPosition2 = code.Length };
                    code.Append(Text, start, end - start);
                    replace.EndPosition2 = code.Length;
                    replaces?.Add(replace);
                    code.Append(expression ? (vb ? ")" : ");") : string.Empty).Append("\r\n");
                }
            }
        }

        private string TemplateValue(string name)
        {
            return TemplateDirective == null ? null : TemplateDirective.AttributeValue(name);
        }

        /// <summary> A C# or VB string literal of <paramref name="value"/>, control characters escaped. </summary>
        private static string Literal(string value, bool vb)
        {
            var parts = new List<string>();
            var literal = new StringBuilder();
            foreach (char c in value)
            {
                int escape = "\r\n\t\"\\".IndexOf(c);
                if (c == '"' && vb)
                {
                    literal.Append("\"\"");
                }
                else if (escape >= 0 && !vb)
                {
                    literal.Append('\\').Append("rnt\"\\"[escape]);
                }
                else if (c < ' ' || c == '\u0085' || c == '\u2028' || c == '\u2029')
                {
                    if (vb)
                    {
                        parts.Add(literal.Length > 0 ? "\"" + literal + "\"" : null);
                        parts.Add("Global.Microsoft.VisualBasic.ChrW(" + (int)c + ")");
                        literal.Clear();
                    }
                    else
                    {
                        literal.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                }
                else
                {
                    literal.Append(c);
                }
            }
            if (literal.Length > 0 || parts.Count == 0)
            {
                parts.Add("\"" + literal + "\"");
            }
            return string.Join(" & ", parts.Where(p => p != null));
        }

        /// <summary> A folder name as a namespace segment: characters that no identifier holds become '_'. </summary>
        /// <summary> Where each code block of the template landed in the code <see cref="AssembleScript"/> generated. </summary>
        public sealed class ElementReplaceEventArgs : EventArgs
        {
            internal ElementReplaceEventArgs(List<ElementReplace> replacedElements)
            {
                ReplacedElements = replacedElements;
            }

            public List<ElementReplace> ReplacedElements { get; private set; }

            /// <summary>
            /// One code block (Code or CodeExpression): its code span in the template (1) and in the generated
            /// code (2); the end positions are exclusive.
            /// </summary>
            public sealed class ElementReplace
            {
                public int StartPosition1 { get; internal set; }

                public int EndPosition1 { get; internal set; }

                public int StartPosition2 { get; internal set; }

                public int EndPosition2 { get; internal set; }
            }
        }
    }
}
