/*
 * Runs a code snippet renderer against the active editor document and writes its output into the
 * text. CanRunSnippet gates both visibility and the click. RunSnippet collects snippet renderers
 * from the other Reegenerator projects in the solution and works out the anchor text at the caret
 * or selection. It picks one snippet by file extension and anchor, runs it through the item's
 * RunDirective, and edits the document as the snippet's ReplacementMode asks. A null from
 * GetAnchorInfo or ChooseSnippet stops the chain, and AnchorInfo carries the anchor and its
 * position from the anchor step to the edit.
 */
namespace Jalrovel.Reegenerator.VsPackage.UI
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Generators;
    using Generators.Renderer;
    using DynamicCode;
    using EnvDTE;
    using Wrappers;

    #endregion

    internal class MenuCommandRunSnippet : MenuCommandBase
    {
        internal MenuCommandRunSnippet(VsPackage vsPackage)
            : this(vsPackage, PkgCmdIDList.cmdidRunSnippet, false)
        {
        }

        internal MenuCommandRunSnippet(VsPackage vsPackage, PkgCmdIDList commandId, bool useEnabledState) : base(vsPackage, commandId, useEnabledState)
        {
        }

        internal override bool QueryVisible(DTE dte, EventArgs args)
        {
            return CanRunSnippet(dte);
        }

        internal override void OnClick(DTE dte, EventArgs args)
        {
            // CanRunSnippet is checked again at click time, so a click with no runnable document
            // does nothing.
            if (CanRunSnippet(dte))
            {
                RunSnippet(dte);
            }
        }

        private bool CanRunSnippet(DTE dte)
        {
            // The document must belong to a project, be found in the solution by its path, sit
            // outside any Reegenerator project, and expose a text selection. Snippets come from
            // Reegenerator projects and are applied to other projects.
            if (dte.Solution != null && dte.ActiveDocument != null && dte.ActiveDocument.ProjectItem != null)
            {
                var projectItem = Wrappers.ProjectItem.FromPath(dte.Solution, dte.ActiveDocument.FullName);
                if (projectItem != null && !projectItem.Project.IsReegeneratorProject && dte.ActiveDocument.Selection is TextSelection)
                {
                    return true;
                }
            }

            return false;
        }

        private void RunSnippet(DTE dte)
        {
            try
            {
                var projectItem = Wrappers.ProjectItem.FromProjectItem(dte.ActiveDocument.ProjectItem);
                var allSnippets = GetSolutionSnippets(projectItem);
                var anchorInfo = GetAnchorInfo(projectItem, allSnippets);
                // A null snippet ends the command with no edit. That covers no snippets, no
                // anchor, no match or a cancelled dialog, and ChooseSnippet shows the messages.
                var snippet = ChooseSnippet(projectItem, allSnippets, anchorInfo);

                if (snippet != null)
                {
                    var results = projectItem.RunDirective(snippet.Renderer);
                    // Nothing is inserted unless the run returned both code bytes and an Encoding
                    // to decode them.
                    if (results != null && results.GeneratedCode != null && results.Encoding != null)
                    {
                        // An undo context is opened only if none is open yet, so the edits form
                        // one undo step named Reegenerator Snippet. An enclosing context opened
                        // elsewhere is left alone.
                        var isUndoOpen = dte.UndoContext.IsOpen;
                        if (!isUndoOpen)
                        {
                            dte.UndoContext.Open("Reegenerator Snippet", false);
                        }

                        try
                        {
                            var editPoint = anchorInfo.TextDocument.CreateEditPoint();
                            switch (snippet.TypeInfo.CodeSnippetAttribute.ReplacementMode)
                            {
                                case CodeSnippetAttribute.ReplacementModes.ReplaceCurrentLine:
                                    // The text of the anchor's line is removed, line break aside,
                                    // and the text is inserted in its place.
                                    editPoint.MoveToLineAndOffset(anchorInfo.StartLine, 1);
                                    // lineEnd goes to the end of EndLine, so a multi-line
                                    // selection has every line cleared from StartLine, column 1,
                                    // onward.
                                    var lineEnd = anchorInfo.TextDocument.CreateEditPoint();
                                    lineEnd.MoveToLineAndOffset(anchorInfo.EndLine, 1);
                                    lineEnd.EndOfLine();
                                    editPoint.Delete(lineEnd);
                                    break;

                                case CodeSnippetAttribute.ReplacementModes.InsertAfterCurrentLine:
                                    // A new line is opened after the anchor's line, so the
                                    // generated text lands after the anchored word.
                                    editPoint.MoveToLineAndOffset(anchorInfo.EndLine, 1);
                                    editPoint.EndOfLine();
                                    // After the line break is inserted, the edit point sits at the
                                    // start of the new line, and that is where the generated text
                                    // goes.
                                    editPoint.Insert(Environment.NewLine);
                                    break;

                                case CodeSnippetAttribute.ReplacementModes.ReplaceSelecteedLines:
                                    // Only the anchor span is deleted: the word found around the
                                    // caret, or the selected text, up to its exclusive end offset.
                                    editPoint.MoveToLineAndOffset(anchorInfo.StartLine, anchorInfo.StartLineCharOffset);
                                    var selectionEnd = anchorInfo.TextDocument.CreateEditPoint();
                                    selectionEnd.MoveToLineAndOffset(anchorInfo.EndLine, anchorInfo.EndLineCharOffset);
                                    editPoint.Delete(selectionEnd);
                                    break;

                                case CodeSnippetAttribute.ReplacementModes.ReplaceFile:
                                    editPoint.MoveToPoint(anchorInfo.TextDocument.StartPoint);
                                    editPoint.Delete(anchorInfo.TextDocument.EndPoint);
                                    break;
                            }

                            // Each mode leaves editPoint at the insertion spot: the start of the
                            // deleted range, or the start of the newly opened line.
                            editPoint.Insert(results.Encoding.GetString(results.GeneratedCode));
                        }
                        finally
                        {
                            // The context is closed only when this call opened it and it is still
                            // open.
                            if (!isUndoOpen && dte.UndoContext.IsOpen)
                            {
                                dte.UndoContext.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // If we have our output pane trace listener defined, active output window
                if (Trace.Listeners.OfType<OutputPaneTraceListener>().FirstOrDefault() != null)
                {
                    var output = dte.Windows.Item(EnvDTE.Constants.vsWindowKindOutput);
                    if (output != null)
                    {
                        output.Activate();
                    }
                }

                Trace.WriteLine(exception.ToString());
                throw;
            }
        }

        /// <summary>
        /// Builds each other Reegenerator project in the solution and gathers its renderer types
        /// that carry CodeSnippetAttribute. Each one is tagged with its project's path relative to
        /// the solution. The edited item's own project is excluded by comparing FullName.
        /// </summary>
        private List<ChooseRenderersModel.RenderTypeInfoModel> GetSolutionSnippets(Wrappers.ProjectItem projectItem)
        {
            var reegeneratorProjects = new List<Wrappers.Project>();
            foreach (Wrappers.Project project in Wrappers.Solution.GetSolutionProjects(projectItem.Solution).Values)
            {
                try
                {
                    // An exception while inspecting one project is caught, so that project is
                    // skipped and the rest are still examined.
                    if (project.FullName != projectItem.Project.FullName && project.IsReegeneratorProject)
                    {
                        reegeneratorProjects.Add(project);
                    }
                }
                catch
                {
                }
            }

            var snippets = new List<ChooseRenderersModel.RenderTypeInfoModel>();
            foreach (var project in reegeneratorProjects)
            {
                try
                {
                    // Build returns the assembly path that is then read for renderer types. If the
                    // build or the load fails, the message is traced and that project adds no
                    // snippets.
                    var assemblyPath = project.Build();
                    RendererTypesLoader.RenderTypeInfo[] renderTypeInfos = null;
                    // The types are read through a RendererTypesLoader created in an
                    // AppDomainWrapper, and both are disposed once GetRenderTypes returns.
                    using (var appDomain = new AppDomainWrapper())
                    using (var rendererTypesLoader = appDomain.CreateInstanceAndUnwrap<RendererTypesLoader>())
                    {
                        renderTypeInfos = rendererTypesLoader.GetRenderTypes(assemblyPath);
                    }

                    if (renderTypeInfos != null)
                    {
                        snippets.AddRange(renderTypeInfos
                            .Where(t => t.CodeSnippetAttribute != null)
                            .Select(t => new ChooseRenderersModel.RenderTypeInfoModel(t, project.RelativePathToSolution)));
                    }
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception.Message);
                }
            }

            return snippets;
        }

        /// <summary>
        /// Returns the text that snippets are matched against, together with its position. With no
        /// selection, the anchor is the run of characters other than spaces and tabs around the
        /// caret; otherwise it is the selected text with the selection's corners. Null means no
        /// snippets, no text selection or no TextDocument. The item's own open document is
        /// preferred over the active one.
        /// </summary>
        private AnchorInfo GetAnchorInfo(Wrappers.ProjectItem projectItem, List<ChooseRenderersModel.RenderTypeInfoModel> snippets)
        {
            if (snippets == null || snippets.Count <= 0)
            {
                return null;
            }

            Document document;
            if (projectItem.DteObject.Document != null)
            {
                document = projectItem.DteObject.Document;
            }
            else
            {
                document = projectItem.DteObject.DTE.ActiveDocument;
            }

            var selection = document.Selection as TextSelection;
            if (selection == null)
            {
                return null;
            }

            var textDocument = document.Object("TextDocument") as TextDocument;
            if (textDocument == null)
            {
                return null;
            }

            var info = new AnchorInfo { TextDocument = textDocument };

            if (selection.IsEmpty)
            {
                var editPoint = textDocument.CreateEditPoint();
                var currentLine = selection.ActivePoint.Line;
                string line = editPoint.GetLines(currentLine, currentLine + 1);

                // LineCharOffset is 1-based, so one is subtracted to get a string index. On the
                // line foo bar baz with the caret at offset 6, indexOfCaret is 5 and the next
                // separator is at 7.
                var indexOfCaret = selection.ActivePoint.LineCharOffset - 1;
                var separators = new[] { ' ', '\t' };
                var indexOfAnchorEnd = line.IndexOfAny(separators, indexOfCaret);
                if (indexOfAnchorEnd == -1)
                {
                    indexOfAnchorEnd = line.Length;
                }

                int indexOfAnchorStart;
                if (indexOfCaret < line.Length)
                {
                    if (indexOfCaret > 0)
                    {
                        // The backward search starts one left of the caret, so a caret right after
                        // a word still takes that word. On foo bar with the caret at offset 4, the
                        // end is the space at 3 and the start is 0, which gives foo. In the bar
                        // example, the separator at 3 makes the start 4.
                        indexOfAnchorStart = line.LastIndexOfAny(separators, indexOfCaret - 1);
                        if (indexOfAnchorStart == -1)
                        {
                            indexOfAnchorStart = 0;
                        }
                        else
                        {
                            indexOfAnchorStart += 1;
                        }
                    }
                    else
                    {
                        indexOfAnchorStart = 0;
                    }
                }
                else
                {
                    // With the caret at the line end, both the start and the end equal the line
                    // length, so the anchor is empty.
                    indexOfAnchorStart = line.Length;
                }

                info.Anchor = line.Substring(indexOfAnchorStart, indexOfAnchorEnd - indexOfAnchorStart);
                info.StartLine = selection.ActivePoint.Line;
                // Offsets are stored back in 1-based form, with the end one past the last anchor
                // character. In the bar example they are 5 and 8.
                info.StartLineCharOffset = indexOfAnchorStart + 1;
                info.EndLine = selection.ActivePoint.Line;
                info.EndLineCharOffset = indexOfAnchorEnd + 1;
            }
            else
            {
                info.Anchor = selection.Text;
                info.StartLine = selection.TopPoint.Line;
                info.StartLineCharOffset = selection.TopPoint.LineCharOffset;
                info.EndLine = selection.BottomPoint.Line;
                info.EndLineCharOffset = selection.BottomPoint.LineCharOffset;
            }

            return info;
        }

        /// <summary>
        /// Filters the snippets by the item's extension and by the anchor, and returns the one to
        /// run, or null after telling the user why. A null pattern matches anything. Regex.IsMatch
        /// succeeds on a match anywhere in the text unless the pattern is anchored.
        /// </summary>
        private ChooseRendererModel ChooseSnippet(Wrappers.ProjectItem projectItem, List<ChooseRenderersModel.RenderTypeInfoModel> snippets, AnchorInfo anchorInfo)
        {
            // A null anchorInfo also ends up here, so the no-snippets message appears as well when
            // the document has no text selection or TextDocument.
            if (snippets == null || snippets.Count <= 0 || anchorInfo == null)
            {
                MessageBox.Show(
                    string.Format(
                    "No Reegenerator code snippets defined. Use {0} attribute on {1} child classes to define snippets",
                    typeof(CodeSnippetAttribute).FullName,
                    typeof(CodeRenderer).FullName),
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
                return null;
            }

            var matchingSnippets = snippets
                .Where(s => s.TypeInfo.CodeSnippetAttribute.ExtensionRegularExpression == null || Regex.IsMatch(projectItem.Extension, s.TypeInfo.CodeSnippetAttribute.ExtensionRegularExpression))
                .Where(s => s.TypeInfo.CodeSnippetAttribute.CodeAnchorExpression == null || Regex.IsMatch(anchorInfo.Anchor, s.TypeInfo.CodeSnippetAttribute.CodeAnchorExpression))
                .ToList();

            if (matchingSnippets.Count == 0)
            {
                MessageBox.Show(
                    "None of Reegenerator code snippets matched current document and selection",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);

                return null;
            }

            // A single match with no properties to fill in runs straight away, without the dialog.
            // It is wrapped in a ChooseSnippetModel only to obtain its renderer model.
            if (matchingSnippets.Count == 1 && (matchingSnippets[0].TypeInfo.Properties == null || matchingSnippets[0].TypeInfo.Properties.Count == 0))
            {
                return new ChooseSnippetModel(new List<ChooseRenderersModel.RenderTypeInfoModel> { matchingSnippets[0] }).Renderers[0];
            }

            var chooseSnippetForm = new ChooseSnippetForm(new ChooseSnippetModel(matchingSnippets));
            // The dialog result is compared with true, so a cancelled or closed dialog yields
            // null.
            return chooseSnippetForm.ShowDialog(projectItem.DteObject.DTE) == true ? chooseSnippetForm.Model.SelectedRenderer : null;
        }

        /// <summary>
        /// Carries the anchor text and its span from GetAnchorInfo to the edit. Lines and offsets
        /// are 1-based, and the end offset points just past the last anchor character.
        /// </summary>
        private class AnchorInfo
        {
            internal string Anchor { get; set; }

            internal TextDocument TextDocument { get; set; }

            internal int StartLine { get; set; }

            internal int StartLineCharOffset { get; set; }

            internal int EndLine { get; set; }

            internal int EndLineCharOffset { get; set; }
        }
    }
}
