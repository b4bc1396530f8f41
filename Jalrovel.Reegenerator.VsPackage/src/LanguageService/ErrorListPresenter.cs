/*
 * Mirrors the syntax errors of a Reegenerator script into both the Error List and editor squiggles
 * for each document view. The factory attaches one ErrorListPresenter to each text view as a
 * singleton property. The presenter rebuilds the errors when it is constructed and on every buffer
 * change: it first removes the tasks and squiggles it recorded in previousErrors and
 * previousSquiggles, then adds fresh ones from the parsed script. Closing the view clears them,
 * unhooks both events and disposes the error list provider.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Jalrovel.Reegenerator.Language;

#endregion

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    #region ErrorListPresenterFactory
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("Reegenerator")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal class ErrorListPresenterFactory : IWpfTextViewCreationListener
    {
        [Import]
        private IErrorProviderFactory SquiggleProviderFactory { get; set; }
        [Import(typeof(SVsServiceProvider))]
        private IServiceProvider ServiceProvider { get; set; }

        public void TextViewCreated(IWpfTextView textView)
        {
            // GetOrCreateSingletonProperty keeps a single presenter per view even if the listener
            // is called again for the same view.
            textView.Properties.GetOrCreateSingletonProperty(() => new ErrorListPresenter(textView, SquiggleProviderFactory, ServiceProvider));
        }
    }
    #endregion

    #region ErrorListPresenter
    internal class ErrorListPresenter
    {
        #region Private fields
        private readonly IWpfTextView textView;
        private readonly SimpleTagger<ErrorTag> squiggleTagger;
        private readonly ErrorListProvider errorList;
        /// <summary>
        /// These lists record exactly what this presenter added, so that ClearErrors removes only
        /// those entries.
        /// </summary>
        private readonly List<TrackingTagSpan<IErrorTag>> previousSquiggles;
        private readonly List<ErrorTask> previousErrors;
        #endregion

        #region Constructor
        public ErrorListPresenter(IWpfTextView textView, IErrorProviderFactory squiggleProviderFactory, IServiceProvider serviceProvider)
        {
            this.textView = textView;
            this.textView.TextBuffer.Changed += OnTextBufferChanged;
            this.textView.Closed += OnTextViewClosed;
            this.squiggleTagger = squiggleProviderFactory.GetErrorTagger(this.textView.TextBuffer);
            this.errorList = new ErrorListProvider(serviceProvider);
            this.previousErrors = new List<ErrorTask>();
            this.previousSquiggles = new List<TrackingTagSpan<IErrorTag>>();
            CreateErrors();
        }
        #endregion

        #region Text view and text buffer event handlers
        private void OnTextViewClosed(object sender, EventArgs e)
        {
            // The buffer may outlive the view, so the presenter lets go of it and of the error list.
            ClearErrors();
            this.textView.TextBuffer.Changed -= OnTextBufferChanged;
            this.textView.Closed -= OnTextViewClosed;
            this.errorList.Dispose();
        }

        private void OnTextBufferChanged(object sender, TextContentChangedEventArgs e)
        {
            CreateErrors();
        }
        #endregion

        #region Private methods

        private void ClearErrors()
        {
            previousSquiggles.ForEach(delegate(TrackingTagSpan<IErrorTag> tag)
            {
                // Removes every tagger span whose tracking span equals the recorded one, which is
                // the same tracking span object that was passed to CreateTagSpan.
                this.squiggleTagger.RemoveTagSpans(delegate(TrackingTagSpan<ErrorTag> t) { return tag.Span == t.Span; });
            });
            previousSquiggles.Clear();

            previousErrors.ForEach(delegate(ErrorTask task)
            {
                this.errorList.Tasks.Remove(task);
            });
            previousErrors.Clear();
        }

        private void CreateErrors()
        {
            // GetScript returns the buffer's cached TextBufferScript, and its Script property
            // reparses only when the buffer version has changed.
            Script script = this.textView.TextBuffer.GetScript().Script;
            List<SyntaxError> currentErrors = script.AllErrors;
            // Every change rebuilds the list, so entries follow the errors as they move or change.
            {
                ClearErrors();

                string fileName = this.textView.TextBuffer.Properties.GetProperty<ITextDocument>(typeof(ITextDocument)).FilePath;
                foreach (SyntaxError error in currentErrors)
                {
                    ErrorTask task =
                        new ErrorTask()
                            {
                                Category = TaskCategory.BuildCompile,
                                Priority = TaskPriority.Normal,
                                Document = fileName,
                                ErrorCategory = TaskErrorCategory.Error,
                                Text = error.Message,
                            };

                    // Clamp the error span to the script and convert its position to line/column.
                    int position = error.Position;
                    // The span is clamped to the script. Example: with script length 10, an error
                    // at 12 with length 5 becomes position 9 with length 1. With an empty script,
                    // the position goes to -1, then to 0, and the length becomes 0.
                    if (position >= script.Length)
                    {
                        position = script.Length - 1;
                    }
                    if (position < 0)
                    {
                        position = 0;
                    }
                    int length = error.Length;
                    if (position + length > script.Length)
                    {
                        length = script.Length - position;
                    }

                    Span span = new Span(position, length);
                    // The line number is zero-based, and the column is the offset from that line's
                    // start; for example, position 25 on a line starting at 20 gives column 5.
                    task.Line = this.textView.TextBuffer.CurrentSnapshot.GetLineNumberFromPosition(span.Start);
                    task.Column = span.Start - (int)this.textView.TextBuffer.CurrentSnapshot.GetLineFromLineNumber(task.Line).Start;

                    // Activating the Error List entry runs OnTaskNavigate, which moves the caret
                    // to this line and column.
                    task.Navigate += OnTaskNavigate;
                    this.errorList.Tasks.Add(task);
                    previousErrors.Add(task);

                    // EdgeNegative tracking lets the squiggle follow edits made before the next
                    // rebuild.
                    ITrackingSpan tagSpan = this.textView.TextBuffer.CurrentSnapshot.CreateTrackingSpan(span, SpanTrackingMode.EdgeNegative);
                    this.squiggleTagger.CreateTagSpan(tagSpan, new ErrorTag("syntax error", error.Message));
                    // This second TrackingTagSpan shares the same tracking span and is kept only
                    // as a record, so that ClearErrors can match the tagger's span by equal Span.
                    previousSquiggles.Add(new TrackingTagSpan<IErrorTag>(tagSpan, new ErrorTag("syntax error", error.Message)));
                }
            }
        }

        private void OnTaskNavigate(object source, EventArgs e)
        {
            ErrorTask task = source as ErrorTask;
            if (task != null)
            {
                // Converts the stored line and column back to an absolute offset in the view's
                // current snapshot, then focuses the view so that the caret move takes effect
                // there.
                this.textView.Caret.MoveTo(new SnapshotPoint(this.textView.TextSnapshot, (int)(this.textView.TextSnapshot.GetLineFromLineNumber(task.Line).Start + task.Column)));
                textView.VisualElement.Focus();
            }
        }
        #endregion
    }
    #endregion
}
