// Stand-in for Visual Studio (not a rebuild of it): the user at its keyboard, answering the modal WinForms dialog a
// job opens (a template wizard's), so that jobs run unattended: each answer is applied in turn to the dialog that
// is open. "<control>=<value>" picks the list entry shown as value (a project by name), sets a text or a check box;
// any other answer presses the button showing that text once it is enabled ("Next", "Finish", "Cancel").
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public sealed class DialogAnswers : IDisposable
    {
        private const int Patience = 100;
        private readonly Queue<string> answers;
        private readonly Timer timer = new Timer { Interval = 50 };
        private int waited;

        private readonly bool closeUnanswered;

        /// <summary>
        /// Starts answering on this thread's message loop (a modal dialog's). When asked, a dialog that stays open with
        /// no answer left (a message box) is closed as its Cancel or close button would, its text kept in <see cref="Seen"/>.
        /// </summary>
        public DialogAnswers(IEnumerable<string> answers, bool closeUnanswered = false)
        {
            this.answers = new Queue<string>(answers);
            this.closeUnanswered = closeUnanswered;
            timer.Tick += (sender, e) => Answer();
            timer.Enabled = this.answers.Count > 0 || closeUnanswered;
        }

        /// <summary> The texts of the dialogs answered or closed: caption and the texts shown in them. </summary>
        public List<string> Seen { get; } = new List<string>();

        private static string TextOf(Form form)
        {
            // A message box draws its text itself: that text is the string field of its form.
            IEnumerable<string> drawn = form.GetType().Namespace == typeof(MessageBox).Namespace
                ? form.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)
                      .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(form))
                : new string[0];
            return string.Join(" | ", new[] { form.Text }.Concat(drawn).Concat(All(form).Where(c => c is Label || c is TextBoxBase).Select(c => c.Text))
                                      .Where(t => !string.IsNullOrWhiteSpace(t)).Distinct());
        }

        /// <summary> Why an answer could not be given; the dialog was then cancelled. </summary>
        public string Error { get; private set; }

        /// <summary> The answers not given yet. </summary>
        public int Left
        {
            get { return answers.Count; }
        }

        private void Answer()
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
            if (form == null)
            {
                return;
            }
            if (answers.Count == 0)
            {
                if (closeUnanswered && ++waited > Patience / 10)
                {
                    Seen.Add(TextOf(form));
                    form.DialogResult = DialogResult.Cancel;
                    waited = 0;
                }
                return;
            }
            if (waited == 0)
            {
                Seen.Add(TextOf(form));
            }
            string answer = answers.Peek();
            string error = answer.Contains("=") ? Set(form, answer.Substring(0, answer.IndexOf('=')), answer.Substring(answer.IndexOf('=') + 1)) : Press(form, answer);
            if (error == null)
            {
                answers.Dequeue();
                waited = 0;
                timer.Enabled = answers.Count > 0 || closeUnanswered;
            }
            else if (++waited > Patience)
            {
                Error = string.Format("{0}: {1}", form.Text, error);
                answers.Clear();
                timer.Enabled = false;
                form.DialogResult = DialogResult.Cancel;
            }
        }

        private static string Set(Form form, string name, string value)
        {
            Control control = form.Controls.Find(name, true).FirstOrDefault();
            var list = control as ComboBox;
            if (list != null)
            {
                object entry = list.Items.Cast<object>().FirstOrDefault(i => string.Equals(list.GetItemText(i), value, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    return string.Format("{0} has no entry {1} (it lists: {2})", name, value, string.Join(", ", list.Items.Cast<object>().Select(list.GetItemText)));
                }
                list.SelectedItem = entry;
            }
            else if (control is CheckBox)
            {
                ((CheckBox)control).Checked = bool.Parse(value);
            }
            else if (control != null)
            {
                control.Text = value;
            }
            return control == null ? string.Format("no control {0}", name) : null;
        }

        private static string Press(Form form, string text)
        {
            Button button = All(form).OfType<Button>().FirstOrDefault(b => b.Visible && string.Equals(b.Text.Replace("&", string.Empty).Trim('<', '>', ' '), text, StringComparison.OrdinalIgnoreCase));
            if (button == null || !button.Enabled)
            {
                return string.Format("no enabled button {0}", text);
            }
            button.PerformClick();
            return null;
        }

        private static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
