/*
 * Drives IntelliSense completion and snippet insertion for one text view by sitting in the view's
 * command chain. Initialize registers the controller as a command filter. After that, Exec sees
 * each editor command first. It opens the snippet picker, steps through the fields of an inserted
 * snippet, starts completion sessions on explicit requests or trigger characters, and commits or
 * dismisses the active session on Enter and Tab. Other commands go to the next command target. The
 * active completion session and the current snippet session are the shared state. Session events
 * reset the completion session, and committing a declaration completion that carries a snippet
 * inserts that snippet through the same path the picker uses.
 */
namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    using EnvDTE;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Language.Intellisense;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TextManager.Interop;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Text.Projection;
    using Microsoft.VisualStudio.Utilities;
    using MSXML;
    using Jalrovel.Reegenerator.Language;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class completes when the Enter or Tab key are pressed. It commits the completion if one is selected, otherwise it dismisses
    /// and let the editor handle the keys as usual.
    /// </summary>
    class CompletionController : IIntellisenseController, IOleCommandTarget, IVsExpansionClient
    {
        private ITextView textView;
        /// <summary>
        /// Legacy view wrapper, set once by Initialize; snippet insertion and caret queries go
        /// through it, so they need Initialize to have run.
        /// </summary>
        private IVsTextView vsTextView;
        /// <summary>
        /// Buffers the controller was created for; when the view's data buffer is not a projection,
        /// the caret must map into one of these for completion to start.
        /// </summary>
        private IList<ITextBuffer> subjectBuffers;
        private ICompletionBroker completionBroker;
        /// <summary>
        /// Current completion session, or null when none is open; cleared by the Dismissed and
        /// Committed handlers, and whether it is null decides how Exec routes Enter, Tab and typed
        /// characters.
        /// </summary>
        private ICompletionSession activeSession;
        /// <summary>
        /// Next filter in the view's command chain, filled by AddCommandFilter; commands not fully
        /// handled here are passed to it.
        /// </summary>
        private IOleCommandTarget nextCommandTarget;
        /// <summary>
        /// Session of the snippet inserted last, used by Exec to move between its fields and to end
        /// it on Enter or Escape.
        /// </summary>
        private IVsExpansionSession expansionSession;
        private System.IServiceProvider serviceProvider;

        internal CompletionController(IList<ITextBuffer> subjectBuffers, ITextView textView, ICompletionBroker completionBroker, System.IServiceProvider serviceProvider)
        {
            this.subjectBuffers = subjectBuffers;
            this.textView = textView;
            this.completionBroker = completionBroker;
            this.serviceProvider = serviceProvider;
        }

        #region IIntellisenseController Members

        public void ConnectSubjectBuffer(ITextBuffer subjectBuffer)
        {
        }

        public void DisconnectSubjectBuffer(ITextBuffer subjectBuffer)
        {
        }

        public void Detach(ITextView textView)
        {
        }

        #endregion

        #region Command Target implementation

        /// <summary>
        /// Starts a new session only when none is live and the selection is not a box selection,
        /// and only if the caret maps to a buffer point; otherwise it does nothing.
        /// </summary>
        private void ShowCompletion()
        {
            if (this.activeSession == null || this.activeSession.IsDismissed)
            {
                if (this.textView.Selection.Mode != TextSelectionMode.Box)
                {
                    // Predecessor affinity maps a caret on a buffer boundary to the buffer before
                    // it; in a projection view the point is taken in the data buffer, otherwise in
                    // a subject buffer, and a caret outside them yields no point.
                    var caretPoint = this.textView.TextViewModel.DataBuffer is IProjectionBuffer
                        ? this.textView.Caret.Position.Point.GetPoint(this.textView.TextViewModel.DataBuffer, PositionAffinity.Predecessor)
                        : this.textView.Caret.Position.Point.GetPoint((ITextBuffer textBuffer) => this.subjectBuffers.Contains(textBuffer), PositionAffinity.Predecessor);
                    
                    if (caretPoint.HasValue)
                    {
                        // The broker may return null, in which case activeSession stays null and
                        // no handlers are attached.
                        this.activeSession = this.completionBroker.TriggerCompletion(this.textView);
                        if (this.activeSession != null)
                        {
                            // These handlers reset activeSession so the guard above lets the next
                            // request open a fresh session.
                            this.activeSession.Dismissed += this.OnActiveSessionDismissed;
                            this.activeSession.Committed += this.OnActiveSessionCommitted;
                        }
                    }
                }
            }
        }

        private bool IsCommitKey(char key)
        {
            return false;
        }

        /// <summary>
        /// Checks if the key is a trigger character.
        /// </summary>
        private bool IsTriggerKey(char key)
        {
            // On the typing path with no session, Exec calls this before forwarding the keystroke,
            // so the position and hit test describe where the character is about to go.
            var position = this.textView.Caret.Position.BufferPosition.Position;
            
            var script = this.textView.TextBuffer.GetScript();
            // The hit test reports the caret either inside one atom (Inner, Atom1 set) or between
            // two (Between, Atom1 before and Atom2 after, either possibly null).
            var hitTest = Atom.GetHitTest(script.EditingScript.AllAtoms, position);

            //Show if you hit a code atom or space or letter
            if (key == ' ' || Char.IsLetter(key))
            {
                // Space or a letter opens completion after a directive name, or after an attribute
                // value followed by another attribute or by the closing marker.
                if (hitTest.Type == Atom.HitTest.EType.Between && hitTest.Atom1 != null)
                {
                    // For example, a space typed right after a directive name leaves Atom1 as the
                    // DirectiveName atom and returns true; after a string value it returns true
                    // only if the next atom is an attribute or the directive marker.
                    if (    hitTest.Atom1.ColorFamily == ColorFamily.DirectiveName 
                        ||  (hitTest.Atom1.ColorFamily == ColorFamily.String && hitTest.Atom2 != null && (hitTest.Atom2.ColorFamily == ColorFamily.Attribute || hitTest.Atom2.ColorFamily == ColorFamily.DirectiveMarker)))
                    {
                        return true; 
                    }
                }
            }

            if(key == '<')
            {
                // The '<' character triggers when either neighbouring atom's element belongs to a
                // method, when the atom before is a method or method parameter element, or when
                // the caret is inside a body script.
                if ((hitTest.Type == Atom.HitTest.EType.Between && (IsCodeHit(hitTest.Atom1) || IsCodeHit(hitTest.Atom2) || (hitTest.Atom1 != null && (hitTest.Atom1.Element is Method || hitTest.Atom1.Element is MethodParameter)))))
                {
                    return true;
                }
                else if (hitTest.Type == Atom.HitTest.EType.Inner && hitTest.Atom1.Element is BodyScript )
                {
                    return true;
                }
            }

            // Only the false path resets EditingScript; each true return above leaves it in place.
            script.EditingScript = null;
            return false;
        }

        /// <summary>
        /// Counts an atom as code when its element's parent is a MethodBase; a null atom, element
        /// or parent counts as not code, so callers can pass either neighbour of a Between hit
        /// unchecked.
        /// </summary>
        private static bool IsCodeHit(Atom atom)
        {
            if (atom == null || atom.Element == null || atom.Element.Parent == null)
            {
                return false;
            }
            return atom.Element.Parent is MethodBase;
        }

        private static bool IsWhiteSpaceOrSymbol(char text)
        {
            return Char.IsWhiteSpace(text) || (Constants.SeparatorsPlusDot.Contains(text));
        }

        private void OnActiveSessionDismissed(object sender, EventArgs e)
        {
            this.activeSession = null;
        }

        private void OnActiveSessionCommitted(object sender, EventArgs e)
        {
            // activeSession is still set here because it is cleared only at the end of this
            // handler; completions that are not DeclarationCompletion, or that carry no expansion,
            // insert no snippet.
            var dc = this.activeSession.SelectedCompletionSet.SelectionStatus.Completion as DeclarationCompletion;
            if (dc != null)
            {
                if (dc.VsExpansion != null)
                {
                    // Called while activeSession is non-null, so the span computed there starts at
                    // the session's trigger point.
                    this.InsertCodeExpansion(dc.VsExpansion.Value);
                }
            }
            this.activeSession = null;
        }

        /// <summary>
        /// Builds the target span: with an active session it runs from the trigger point to the
        /// caret, so the snippet goes over the text the session covered; without one it is an empty
        /// span at the caret.
        /// </summary>
        private void InsertCodeExpansion(VsExpansion expansion)
        {
            int startLine, startColumn;
            int endLine, endColumn;
            if (this.activeSession != null)
            {
                // The trigger point is mapped to the current snapshot and turned into a zero-based
                // line and column; position 105 on a line starting at 100 gives column 5.
                var position = this.activeSession.GetTriggerPoint(this.activeSession.TextView.TextBuffer).GetPosition(textView.TextBuffer.CurrentSnapshot);
                startLine = this.textView.TextBuffer.CurrentSnapshot.GetLineNumberFromPosition(position);
                startColumn = position - this.textView.TextBuffer.CurrentSnapshot.GetLineFromPosition(position).Start.Position;
                this.vsTextView.GetCaretPos(out endLine, out endColumn);
            } 
            else 
            {
                this.vsTextView.GetCaretPos(out startLine, out startColumn);
                endColumn = startColumn;
                endLine = startLine;
            }
            this.InsertCodeExpansion(expansion, startLine, startColumn, endLine, endColumn);
        }

        private void InsertCodeExpansion(VsExpansion expansion, int startLine, int startColumn, int endLine, int endColumn)
        {
            IVsTextLines textLines;
            this.vsTextView.GetBuffer(out textLines);
            // The text lines object is cast to IVsExpansion to reach InsertNamedExpansion, which
            // identifies the snippet by title and path.
            IVsExpansion textExpansion = (IVsExpansion)textLines;
            var textSpan = new TextSpan() 
            { 
                iStartIndex = startColumn,
                iEndIndex = endColumn,
                iEndLine = endLine,
                iStartLine = startLine
            };
            // The returned session is stored so Exec can route Tab, Shift+Tab, Enter and Escape to
            // it.
            textExpansion.InsertNamedExpansion(expansion.title, expansion.path, textSpan, null, Constants.RgenLanguageServiceGuid, 0, out this.expansionSession);
        }

        internal void Initialize(IVsTextView commandView)
        {
            // Hooks only the first non-null view; later calls are ignored, so the filter is added
            // once and nextCommandTarget is never overwritten.
            if(this.vsTextView == null && commandView != null) 
            {
                this.vsTextView = commandView;
                // Puts this controller in front of the view's command chain; Exec and QueryStatus
                // dereference nextCommandTarget, so they depend on this having run.
                this.vsTextView.AddCommandFilter(this, out nextCommandTarget);
            }
        }

        /// <summary>
        /// Order of checks matters: snippet commands come first, then an open snippet session gets
        /// Tab, Shift+Tab, Enter and Escape, and only if it declines do those keys reach the
        /// completion logic below.
        /// </summary>
        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (pguidCmdGroup == VSConstants.VSStd2K)
            {
                var cmdId = nCmdID;
                if (cmdId == (uint)VSConstants.VSStd2KCmdID.INSERTSNIPPET 
                    || cmdId == (uint)VSConstants.VSStd2KCmdID.SURROUNDWITH)
                {
                    // If the text manager or its expansion manager is unavailable, no picker
                    // appears but the command is still reported as handled.
                    var textMgr2 = this.serviceProvider.GetService(typeof(SVsTextManager)) as IVsTextManager2;
                    IVsExpansionManager expansionMgr;

                    if (null != textMgr2 && textMgr2.GetExpansionManager(out expansionMgr) == VSConstants.S_OK)
                    {
                        // Both Insert Snippet and Surround With open the same picker with this
                        // controller as client; the chosen item comes back through OnItemChosen.
                        expansionMgr.InvokeInsertionUI(this.vsTextView,
                            this,
                            Constants.RgenLanguageServiceGuid,
                            null /*bstrTypes*/,
                            0 /*iCountTypes*/,
                            1 /*fIncludeNULLType*/,
                            null /*bstrKinds*/,
                            0 /*iCountKinds*/,
                            1 /*fIncludeNULLKind*/,
                            "Insert Snippet",
                            string.Empty /*bstrCompletionChar*/);
                    }

                    return VSConstants.S_OK;
                }
                else if (this.expansionSession != null)
                {
                    // A failed field move falls through, so Tab can still commit a completion or
                    // reach the editor.
                    if (cmdId == (uint) VSConstants.VSStd2KCmdID.TAB
                        && this.expansionSession.GoToNextExpansionField(0) == VSConstants.S_OK)
                    {
                        return VSConstants.S_OK;
                    }
                    else if (cmdId == (uint) VSConstants.VSStd2KCmdID.BACKTAB 
                        && this.expansionSession.GoToPreviousExpansionField() == VSConstants.S_OK)
                    {
                        return VSConstants.S_OK;
                    }
                    else if ((cmdId == (uint) VSConstants.VSStd2KCmdID.RETURN || cmdId == (uint) VSConstants.VSStd2KCmdID.CANCEL) 
                        && this.expansionSession.EndCurrentExpansion(0) == VSConstants.S_OK) 
                    {
                        // The reference is dropped only when ending succeeded; otherwise Enter or
                        // Escape continues to the handling below.
                        this.expansionSession = null;
                        return VSConstants.S_OK;
                    }    
                } 

                // Dismissing first raises Dismissed, which nulls activeSession, so
                // ShowCompletion's guard lets a new session open on each explicit request.
                if (cmdId == (uint)VSConstants.VSStd2KCmdID.AUTOCOMPLETE 
                    || cmdId == (uint)VSConstants.VSStd2KCmdID.COMPLETEWORD)
                {
                    if (this.activeSession != null)
                    {
                        this.activeSession.Dismiss();
                    }
                    this.ShowCompletion();
                    return VSConstants.S_OK;
                }
                else if (this.activeSession != null && (cmdId == (uint) VSConstants.VSStd2KCmdID.RETURN || cmdId == (uint)VSConstants.VSStd2KCmdID.TAB))
                {
                    // If the completion has been selected, then it gets commited, otherwise it dismisses and passes the operation to the editor
                    // Only Enter and Tab are commit characters for this language.
                    if (this.activeSession.SelectedCompletionSet.SelectionStatus.IsSelected)
                    {
                        this.activeSession.Commit();
                    }
                    else
                    {
                        this.activeSession.Dismiss();
                        return this.nextCommandTarget.Exec(pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
                    }
                    return VSConstants.S_OK;
                }
                else if (cmdId == (uint)VSConstants.VSStd2KCmdID.TYPECHAR)
                {
                    // For TYPECHAR, pvaIn points to a VARIANT holding the character as an unsigned
                    // 16-bit value.
                    char ch = (char)(ushort)Marshal.GetObjectForNativeVariant(pvaIn);

                    // 1. Pass along to generate the character in the buffer.
                    if (activeSession == null)
                    {
                        if (IsTriggerKey(ch))
                        {
                            // The character is forwarded first so it is already in the buffer when
                            // the completion session starts.
                            int returnValue = this.nextCommandTarget.Exec(pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
                            this.ShowCompletion();
                            return returnValue;
                        }
                    }
                    else if (this.IsCommitKey(ch))
                    {
                        // We are in the middle of completing, so commit or dismiss the completion based on whether
                        // a selection is active.
                        // Note: This code must occur before the character is passed to the next command target, otherwise
                        // it will trigger a new completion session, nesting the new session within the active session.
                        if (this.activeSession.SelectedCompletionSet.SelectionStatus.IsSelected)
                        {
                            this.activeSession.Commit();
                        }
                        else
                        {
                            this.activeSession.Dismiss();
                        }

                        // 1. Pass along to generate the character in the buffer.
                        int returnValue = this.nextCommandTarget.Exec(pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
                        
                        if (IsTriggerKey(ch))
                        {
                            this.ShowCompletion();
                        }

                        return returnValue;
                    }
                }
            }

            // Commands from other groups, typed characters that trigger nothing, and VSStd2K
            // commands not handled above go to the next filter.
            return this.nextCommandTarget.Exec(pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }

        /// <summary>
        /// Only the first entry of prgCmds is inspected, and cCmds &gt; 0 guards against an empty
        /// array; completion and snippet commands are reported enabled and supported so they reach
        /// Exec, and anything else is answered by the next filter.
        /// </summary>
        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (pguidCmdGroup == VSConstants.VSStd2K && cCmds > 0)
            {
                if ((uint)VSConstants.VSStd2KCmdID.AUTOCOMPLETE == prgCmds[0].cmdID || (uint)VSConstants.VSStd2KCmdID.COMPLETEWORD == prgCmds[0].cmdID)
                {
                    // We always show the command
                    prgCmds[0].cmdf = (uint)OLECMDF.OLECMDF_ENABLED | (uint)OLECMDF.OLECMDF_SUPPORTED;
                    return VSConstants.S_OK;
                }
                else if (prgCmds[0].cmdID == (uint)VSConstants.VSStd2KCmdID.INSERTSNIPPET
                    || prgCmds[0].cmdID == (uint)VSConstants.VSStd2KCmdID.SURROUNDWITH)
                {
                    prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED);
                    return VSConstants.S_OK;
                }
            }

            return this.nextCommandTarget.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        #endregion

        #region IVsExpansionClient implementation

        public int EndExpansion()
        {
            return VSConstants.S_OK;
        }

        public int FormatSpan(IVsTextLines pBuffer, TextSpan[] ts)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// No snippet functions are provided: each field function request gets a null function with
        /// success.
        /// </summary>
        public int GetExpansionFunction(IXMLDOMNode xmlFunctionNode, string bstrFieldName, out IVsExpansionFunction pFunc)
        {
            pFunc = null;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Every kind and type is reported valid, so the picker filters nothing out on these
        /// grounds.
        /// </summary>
        public int IsValidKind(IVsTextLines pBuffer, TextSpan[] ts, string bstrKind, out int pfIsValidKind)
        {
            pfIsValidKind = 1;
            return VSConstants.S_OK;
        }

        public int IsValidType(IVsTextLines pBuffer, TextSpan[] ts, string[] rgTypes, int iCountTypes, out int pfIsValidType)
        {
            pfIsValidType = 1;
            return VSConstants.S_OK;
        }

        public int OnAfterInsertion(IVsExpansionSession pSession)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeInsertion(IVsExpansionSession pSession)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called by the snippet picker; wraps the chosen title and path in a VsExpansion and
        /// inserts it through the same path used for committed completions.
        /// </summary>
        public int OnItemChosen(string pszTitle, string pszPath)
        {
            this.InsertCodeExpansion(new VsExpansion() { path = pszPath, title = pszTitle } );
            return VSConstants.S_OK;
        }

        public int PositionCaretForEditing(IVsTextLines pBuffer, TextSpan[] ts)
        {
            return VSConstants.S_OK;
        }

        #endregion
    }
}
