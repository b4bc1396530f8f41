namespace Jalrovel.Reegenerator.VsPackage.LanguageService {
	using System;
	using System.ComponentModel.Design;
	using Microsoft.VisualStudio;
	using Microsoft.VisualStudio.Package;
	using Microsoft.VisualStudio.OLE.Interop;
	using Microsoft.VisualStudio.TextManager.Interop;
    using Jalrovel.Reegenerator.Language;
	/// <summary>Inside this class you can locate all the method calls on a Visual Studio instance for this code window.</summary>
	class ViewFilter : Microsoft.VisualStudio.Package.ViewFilter {
		/// <summary>This view filter will be used to decide what to display on the source code window.</summary>
		public ViewFilter(CodeWindowManager codeManager, IVsTextView textView) : base(codeManager, textView) {
		} // ViewFilter()

		/// <summary>Ensures whole line whenever we're entering text.</summary>
		protected override int ExecCommand(ref Guid guidCmdGroup, uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
		{
			// Increment the change count because of changes in here. This will let us
			// take the fast path when handling it in the parser.
			base.Source.ChangeCount++;
			// Every command counts as a change, even ones that do not edit text.
			Source source = (Source) base.Source;
			int numberOfLinesBefore = 0, lineBefore = 0, colBefore = 0;
			// Only the VB dialect tracks the caret. Line count and caret are read before the
			// command runs, to compare afterwards.
			if(source.Script.Language == "VB") {
				// Get the user position on the buffer.
				source.Script.AnLex.GetLineCount(ref numberOfLinesBefore);
				base.TextView.GetCaretPos(out lineBefore, out colBefore);
			}
			
			int retValue = base.ExecCommand(ref guidCmdGroup, nCmdId, nCmdexecopt, pvaIn, pvaOut);
			if(ErrorHandler.Succeeded(retValue) && source.Script.Language == "VB") {
				//Get the current position.
				int numberOfLinesAfter = 0, lineAfter = 0, colAfter = 0;
				base.TextView.GetCaretPos(out lineAfter, out colAfter);
				//Get positions
				source.Script.AnLex.GetLineCount(ref numberOfLinesAfter);
				// A caret left at 0,0 while the line count changed is moved to the end of the line
				// shifted by the lines gained. Caret on line 5, 10 lines before and 12 after: line
				// 7, end.
				if(lineAfter == 0 && colAfter == 0 && numberOfLinesAfter != numberOfLinesBefore) {
					lineAfter = lineBefore+(numberOfLinesAfter-numberOfLinesBefore);
					source.Script.AnLex.GetLengthOfLine(lineAfter, ref colAfter);
					base.TextView.SetCaretPos(lineAfter, colAfter);
				}
			}
			return retValue;
		} // ExecCommand()
	} // class ViewFilter
} // namespace Jalrovel.Reegenerator.VsPackage.LanguageService
