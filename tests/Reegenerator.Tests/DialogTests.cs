/*
 * Opens the package's WinForms dialogs modally and acts on them from a timer: DialogAnswers
 * answers message boxes, and Steps makes the clicks and picks DialogAnswers cannot. Both find the
 * current dialog through Application.OpenForms, so every class in the collection defined here runs
 * alone. Each test checks the dialog's result, that Steps reported no error, and the files,
 * metadata or settings the dialog left. Tests that change static registration settings restore
 * them in finally.
 */
namespace Reegenerator.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Jalrovel.Reegenerator;
    using Jalrovel.Reegenerator.VsPackage.UI;
    using VisualStudio;
    using Xunit;

    /// <summary> Modal dialogs are found through Application.OpenForms, shared by every test thread: these run alone. </summary>
    [CollectionDefinition("WinForms dialogs", DisableParallelization = true)]
    public class DialogsCollection
    {
    }

    /// <summary> The package's WinForms dialogs, opened as the package opens them and answered under Xvfb. </summary>
    [Collection("WinForms dialogs")]
    public class DialogTests
    {
        /// <summary>
        /// Searches all nested controls by Name; Single fails when none or more than one match.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BulkRenderRegeneratesTheCheckedRendererItems(bool selected)
        {
            Ide ide = Example.Open();
            Assert.True(ide.RunCustomTool(Example.Item(ide, "RenderersLibrary/Seasons.rgt")), string.Join("\n", ide.Errors));
            if (selected)
            {
                // Only then does Seasons.xml come into the dialog checked.
                ide.Selection.Add(Example.Item(ide, "ClassLibrary/Seasons.xml"));
            }
            string output = Path.Combine(ide.Model.Directory, "ClassLibrary", "Seasons.Designer.cs");

            // Items selected in Solution Explorer come checked; with none checked, Next stays off (then Cancel). Finish is
            // pressed once the run is over: until the wizard first asks the page, it is on as soon as the run starts.
            // The run traces on its worker thread: a control touched from there fails, as it does on Windows.
            Control.CheckForIllegalCrossThreadCalls = true;
            // With an item checked, Steps presses Next, then Finish once the progress bar shows
            // one item done; with none, it presses Cancel once Next is seen disabled.
            using (var form = new BulkRender { Solution = ide.Dte.Solution })
            using (var user = selected ? new Steps(Step<BulkRender>(f => Find<Button>(f, "btnNext").Enabled, f => Find<Button>(f, "btnNext").PerformClick()),
                                                   Step<BulkRender>(f => Find<Button>(f, "btnFinish").Enabled && Find<ProgressBar>(f, "_progressBar").Value == 1, f => Find<Button>(f, "btnFinish").PerformClick()))
                                       : new Steps(Step<BulkRender>(f => !Find<Button>(f, "btnNext").Enabled, f => Find<Button>(f, "btnCancel").PerformClick())))
            {
                Assert.Equal(selected ? DialogResult.OK : DialogResult.Cancel, form.ShowDialog());
                Assert.Null(user.Error);
                // Either way the tree holds one solution node, one project and one file.
                TreeNode solution = Find<HierarchyCheckBoxExplorer>(form, "_tvProjectItems").Nodes.Cast<TreeNode>().Single();
                Assert.Equal("ClassLibrary", solution.Nodes.Cast<TreeNode>().Single().Text);
                Assert.Equal("Seasons.xml", solution.Nodes[0].Nodes.Cast<TreeNode>().Single().Text);
                // Seasons.Designer.cs exists only when the wizard ran the checked item.
                Assert.Equal(selected, File.Exists(output));
                if (selected)
                {
                    Assert.Equal("1", Find<Label>(form, "_lblSuccessCount").Text);
                    Assert.Equal("0", Find<Label>(form, "_lblFailCount").Text);
                    Assert.Contains("Rendering Seasons.xml", Find<TextBox>(form, "_txtTrace").Text);
                }
            }
        }

        [Fact]
        public void TheWizardFollowsItsHandlersOnPagesAndOnFinish()
        {
            // Three empty pages, told apart by reference.
            var pages = new[] { new Jalrovel.Reegenerator.Wizards.Page(), new Jalrovel.Reegenerator.Wizards.Page(), new Jalrovel.Reegenerator.Wizards.Page() };
            using (var form = new Form())
            using (var wizard = new Jalrovel.Reegenerator.Wizards.Wizard { Dock = DockStyle.Fill })
            using (var user = new Steps(Step<Form>(f => true, f => Find<Button>(f, "btnFinish").PerformClick()), Step<Form>(f => true, f => Find<Button>(f, "btnFinish").PerformClick())))
            {
                // A page that a before-add handler refuses takes no place: the pages after it still go in.
                wizard.Pages.Add(pages[0]);
                // Subscribed after the first Add, so pages[0] goes in unchecked; the handler
                // refuses only pages[1].
                wizard.Pages.OnBeforeAddPage += (sender, e) => e.Cancel = e.Page == pages[1];
                wizard.Pages.InsertRange(1, pages.Skip(1));
                // pages[2] takes index 1 after pages[1] is refused.
                Assert.Equal(new[] { pages[0], pages[2] }, wizard.Pages);

                int finishes = 0;
                // Finish stays enabled on every state query.
                wizard.QueryWizardState += (sender, e) => e.FinishEnabled = true;
                // The first Finish is cancelled and the second goes through, so Steps queues two
                // Finish clicks and finishes ends at 2.
                wizard.Finish += (sender, e) => e.Cancel = ++finishes == 1;
                form.Controls.Add(wizard);
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Null(user.Error);
                Assert.Equal(2, finishes);
            }
        }

        [Fact]
        public void OptionsPageEditorsGiveTheValueBackWithoutAContext()
        {
            // The property grid may hand an editor no context: each "..." editor then gives the value back as it is,
            // without calling itself again (that recursion would not end).
            foreach (var editor in new System.Drawing.Design.UITypeEditor[] { new HelpPathEditor(), new InstallEditor() })
            {
                // With a null context the value comes back unchanged.
                Assert.Equal("setup.msha", editor.EditValue(null, "setup.msha"));
            }
        }

        private class HelpPathEditor : Jalrovel.Reegenerator.VsPackage.IntegratedHelpPathEditor
        {
            private int depth;

            public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                // depth is never decremented, so any second call on this instance, including the
                // base calling itself, fails the assert.
                Assert.Equal(1, ++depth);
                return base.EditValue(context, provider, value);
            }
        }

        private class InstallEditor : Jalrovel.Reegenerator.VsPackage.PostInstallEditor
        {
            private int depth;

            public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                // Counts calls the same way as HelpPathEditor.
                Assert.Equal(1, ++depth);
                return base.EditValue(context, provider, value);
            }
        }

        [Theory]
        [InlineData("_btnAgree", DialogResult.OK)]
        [InlineData("_btnDisagree", DialogResult.Cancel)]
        [InlineData("Esc", DialogResult.Cancel)]
        public void ShowLicenseGivesOkOnlyOnAgree(string answer, DialogResult result)
        {
            // Esc goes to the form as a dialog key, as the keyboard gives it.
            using (var form = new ShowLicense())
            using (var user = new Steps(Step<ShowLicense>(f => true, f =>
            {
                if (answer == "Esc")
                {
                    // ProcessDialogKey is protected, so it is reached by reflection.
                    typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] { Keys.Escape });
                }
                else
                {
                    Find<Button>(f, answer).PerformClick();
                }
            })))
            {
                Assert.Equal(result, form.ShowDialog());
                Assert.Null(user.Error);
                // The licence text is loaded into the rich text box whatever the answer.
                Assert.Contains("End-User Licence Agreement", Find<RichTextBox>(form, "_rtbEULA").Text);
            }
        }

        [Theory]
        [InlineData("someone@example.com", "", false)]
        [InlineData("", "ABCD-1234", false)]
        [InlineData("someone@example.com", "ABCD-1234", false)]
        [InlineData("", "", true)]
        public void OptionsPageApplyRefusesAnyPairButNone(string email, string serial, bool applied)
        {
            Ide ide = Example.Open();
            // The registration values are static and shared, so they are saved here and restored
            // in finally.
            string[] saved = { Constants.RegistrationEmailAddress, Constants.RegistrationSerialNumber };
            try
            {
                Constants.RegistrationEmailAddress = "old@example.com";
                Constants.RegistrationSerialNumber = "OLD-SERIAL";
                Jalrovel.Reegenerator.VsPackage.OptionsPageGeneral page = VisualStudio.Program.NewOptionsPage(ide);
                // Stored settings are loaded before the typed pair overwrites them.
                page.LoadSettingsFromStorage();
                page.EmailAddress = email;
                page.SerialNumber = serial;
                using (var user = new DialogAnswers(new string[0], true))
                {
                    // ApplyOptions returns whether the pair was applied; each refusal shows
                    // exactly one message box starting with Error.
                    Assert.Equal(applied, VisualStudio.Program.ApplyOptions(page));
                    Assert.Equal(applied ? 0 : 1, user.Seen.Count(s => s.StartsWith("Error")));
                }
                // A refused pair leaves the old values; the empty pair clears both.
                Assert.Equal(applied ? "" : "old@example.com", Constants.RegistrationEmailAddress);
                Assert.Equal(applied ? "" : "OLD-SERIAL", Constants.RegistrationSerialNumber);
                Assert.False(Jalrovel.Reegenerator.Generators.CustomTool.IsRegistered);
            }
            finally
            {
                Constants.RegistrationEmailAddress = saved[0];
                Constants.RegistrationSerialNumber = saved[1];
                // Clears the licence data so later tests start unregistered.
                Jalrovel.Reegenerator.Generators.CustomTool.LicenseInfo = null;
            }
        }

        [Fact]
        public void RegisterRefusesThePairAndStaysOpen()
        {
            string email = Constants.RegistrationEmailAddress;
            using (var form = new Jalrovel.Reegenerator.Wizards.Register.Register())
            using (var user = new DialogAnswers(new[] { "OK", "Cancel" }))
            {
                // Typed and clicked outside the answers' timer: under Mono a timer does not tick again while its handler
                // waits on the message box that the click opens.
                form.Shown += (sender, e) => form.BeginInvoke((Action)(() =>
                {
                    Find<TextBox>(form, "_txtEmail").Text = "someone@example.com";
                    Find<TextBox>(form, "_txtSerial").Text = "ABCD-1234";
                    Find<Button>(form, "_btnRegister").PerformClick();
                }));
                Assert.Equal(DialogResult.Cancel, form.ShowDialog());
                Assert.Null(user.Error);
                Assert.Equal(0, user.Left);
                Assert.StartsWith("Error", user.Seen[0]);
            }
            // The refusal left the stored email as it was.
            Assert.Equal(email, Constants.RegistrationEmailAddress);
            Assert.False(Jalrovel.Reegenerator.Generators.CustomTool.IsRegistered);
        }

        [Fact]
        public void AttachInfoSavesTheRendererPickedFromAProject()
        {
            Ide ide = Example.Open();
            Assert.True(ide.RunCustomTool(Example.Item(ide, "RenderersLibrary/Seasons.rgt")), string.Join("\n", ide.Errors));
            ItemModel xml = Example.Item(ide, "ClassLibrary/Seasons.xml");
            DialogResult result;

            using (var form = new AttachInfo { ProjectItem = ide.GetProjectItem(xml) })
            using (var user = new Steps(
                Step<AttachInfo>(f => true, f =>
                {
                    // A click on the renderer's cell: it becomes the current cell, then the click is handled.
                    var grid = Find<DataGridView>(f, "dgvAttachedRenderers");
                    // The renderer cell of the first row is made current before its click is
                    // raised.
                    grid.CurrentCell = grid[grid.Columns["CodeGenerator"].Index, 0];
                    // OnCellClick is protected, so it is reached by reflection with the current
                    // column and row 0; it opens the renderer picker.
                    typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.CurrentCell.ColumnIndex, 0) });
                }),
                Step<CodeRendererPicker>(f => Find<ListView>(f, "lvProjects").Items.Count > 0, f => Find<ListView>(f, "lvProjects").Items.Cast<ListViewItem>().Single(i => i.Text == "RenderersLibrary").Selected = true),
                Step<CodeRendererPicker>(f => Renderer(f) != null, f => Find<TreeView>(f, "tvProjectsAssemblyGenerators").SelectedNode = Renderer(f)),
                Step<CodeRendererPicker>(f => true, f => Find<Button>(f, "_btnOK").PerformClick()),
                Step<AttachInfo>(f => true, f => Find<Button>(f, "btnSave").PerformClick())))
            {
                result = form.ShowDialog();
                Assert.Null(user.Error);
            }
            // Read after reopening, so the saved project path is checked, relative to
            // ClassLibrary.
            Assert.Contains(@"<ProjectPath>..\RenderersLibrary\RenderersLibrary.csproj</ProjectPath>", Example.Reopen(ide).Model.FindItem(xml.FullPath).GetMetadata("RgenAttachInfo"));
            Assert.Contains("    // Winter", File.ReadAllText(Path.Combine(ide.Model.Directory, "ClassLibrary", "Seasons.Designer.cs")));
            // The item names its generated file in LastGenOutput.
            Assert.Equal("Seasons.Designer.cs", xml.GetMetadata("LastGenOutput"));
            Assert.Equal(DialogResult.OK, result);
        }

        [Theory]
        [InlineData("Reegenerator.Tests.PrefixRenderer", "")]
        [InlineData("Reegenerator.Tests.Missing", "Renderer class cannot be found")]
        public void AttachInfoLoadsARendererByAssemblyNameAndRefusesAMissingClass(string className, string error)
        {
            Ide ide = Example.Open();
            Jalrovel.Reegenerator.Wrappers.ProjectItem seasons = Example.Wrapper(ide, "ClassLibrary/Seasons.xml");
            // Replaces the example's first attached renderer with one found by assembly name, this
            // test assembly, with Prefix set; it is saved before the dialog reads it.
            seasons.DirectivesManager.Directives.AttachedRenderers[0] = new Jalrovel.Reegenerator.Generators.RgenAttachedRenderer
            {
                ClassName = className, Item = "Reegenerator.Tests", ItemElementName = Jalrovel.Reegenerator.Generators.ItemChoiceType.AssemblyName,
                Properties = new System.Collections.Generic.List<Jalrovel.Reegenerator.Generators.RgenAttachedRendererProperty> { new Jalrovel.Reegenerator.Generators.RgenAttachedRendererProperty { Name = "Prefix", Value = "// " } },
            };
            seasons.DirectivesManager.Save();
            string output = Path.Combine(ide.Model.Directory, "ClassLibrary", "Seasons.Designer.cs");

            // Save; a refusal comes in a message box, then the dialog is cancelled.
            using (var form = new AttachInfo { ProjectItem = ide.GetProjectItem(Example.Item(ide, "ClassLibrary/Seasons.xml")) })
            using (var user = new Steps(
                Step<AttachInfo>(f => true, f => Find<Button>(f, "btnSave").PerformClick()),
                Step<Form>(f => !(f is AttachInfo), f => f.DialogResult = DialogResult.OK),
                Step<AttachInfo>(f => true, f => Find<Button>(f, "btnCancel").PerformClick())))
            {
                Assert.Equal(error.Length == 0 ? DialogResult.OK : DialogResult.Cancel, form.ShowDialog());
                Assert.Null(user.Error);
                var rows = (System.Data.DataTable)Find<DataGridView>(form, "dgvAttachedRenderers").DataSource;
                // The first row's errorMessage is empty when the class loads, and the refusal text
                // otherwise.
                Assert.Equal(error, rows.Rows[0]["errorMessage"]);
            }
            // Only a run of PrefixRenderer leaves an output ending with its prefix.
            Assert.Equal(error.Length == 0, File.Exists(output) && File.ReadAllText(output).EndsWith("// "));
        }

        private static TreeNode Renderer(Form picker)
        {
            // Null until the picker's tree holds a renderer node, tagged with its type info and
            // named Seasons, so the step waiting on it stays unready.
            return Nodes(Find<TreeView>(picker, "tvProjectsAssemblyGenerators").Nodes)
                .FirstOrDefault(n => n.Tag is Jalrovel.Reegenerator.DynamicCode.RendererTypesLoader.RenderTypeInfo && n.Text == "Seasons");
        }

        private static System.Collections.Generic.IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
        {
            // Flattens the tree in pre-order: each node, then its descendants.
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));
        }

        private static Tuple<Func<Form, bool>, Action<Form>> Step<T>(Func<T, bool> ready, Action<T> act) where T : Form
        {
            // The predicate is false for forms of any other type, so the step waits until a T is
            // the topmost modal dialog.
            return Tuple.Create<Func<Form, bool>, Action<Form>>(f => f is T && ready((T)f), f => act((T)f));
        }

        /// <summary>
        /// The user at the keyboard for what DialogAnswers can't do (pick list and tree entries, click a grid cell): each
        /// step acts, once ready, on the modal dialog then open. A step runs as a posted message, not in the timer's tick,
        /// so that a dialog it opens gets the next steps (under Mono a timer does not tick while its handler waits).
        /// </summary>
        private sealed class Steps : IDisposable
        {
            /// <summary>
            /// Steps in the order the dialogs will need them; each is removed before it runs.
            /// </summary>
            private readonly System.Collections.Generic.Queue<Tuple<Func<Form, bool>, Action<Form>>> steps;
            /// <summary>
            /// At 50 ms a tick, the 600 waits allowed below give a step about 30 seconds to become
            /// ready.
            /// </summary>
            private readonly Timer timer = new Timer { Interval = 50 };
            private int waited;

            public Steps(params Tuple<Func<Form, bool>, Action<Form>>[] steps)
            {
                this.steps = new System.Collections.Generic.Queue<Tuple<Func<Form, bool>, Action<Form>>>(steps);
                timer.Tick += (sender, e) => Tick();
                timer.Start();
            }

            public string Error { get; private set; }

            private void Tick()
            {
                // The last visible modal form in OpenForms is taken as the dialog on top.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                // With no dialog open, or all steps done and no error, the tick does nothing.
                if (form == null || (steps.Count == 0 && Error == null))
                {
                    return;
                }
                if (Error == null && steps.Peek().Item1(form))
                {
                    Action<Form> act = steps.Dequeue().Item2;
                    waited = 0;
                    // The action is posted to the form's message loop, so a dialog it opens runs
                    // while the timer keeps ticking.
                    form.BeginInvoke((Action)(() => act(form)));
                }
                else if (Error != null || ++waited > 600)
                {
                    // The count includes the stuck step: with three queued and the first never
                    // ready, the message says step 3 from the end.
                    Error = Error ?? string.Format("{0}: step {1} from the end never ready", form.Text, steps.Count);
                    // Once there is an error, each tick cancels the topmost modal form, closing
                    // nested dialogs one by one until ShowDialog returns.
                    form.DialogResult = DialogResult.Cancel;
                }
            }

            public void Dispose()
            {
                // Disposing stops the timer, so no step acts on later dialogs.
                timer.Dispose();
            }
        }
    }
}
