namespace Jalrovel.Reegenerator.VsPackage.LanguageService {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using System.Linq;
	using Microsoft.VisualStudio.Package;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.TextManager.Interop;
	using Microsoft.VisualStudio.OLE.Interop;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio;
	using Jalrovel.Reegenerator.Language;

	/// <summary>
	/// This is the parser of source code.
	/// It is responsible for determining the color of each token in a source code.
	/// </summary>
	class Colorizer : Microsoft.VisualStudio.Package.Colorizer, IVsColorizer2 {
		/// <summary>LanguageService</summary>
		public readonly LanguageService LanguageService;
		/// <summary>Buffer</summary>
		public readonly IVsTextLines	Buffer;

		/// <summary>Create colorizator.</summary>
		/// <param name="languageService">The language service that is starting this colorizer.</param>
		/// <param name="buffer">Text lines.</param>
		public Colorizer(LanguageService languageService, IVsTextLines buffer) : base(languageService, buffer, null) {
			this.LanguageService	= languageService;
			this.Buffer = buffer;
		} // Colorizer()

		/// <summary>GetSource() returns the source associated to this colorizer.</summary>
		private Source GetSource() {
			return LanguageService.GetSource(Buffer) as Source;
		} // GetSource()

		/// <summary>Fill a memory region with a value.</summary>
		/// <param name="attrs">Memory region</param>
		/// <param name="start">Starting index of array.</param>
		/// <param name="length">Number of items in array.</param>
		/// <param name="value">Value used to fill the array.</param>
		private void memset(uint[] attrs, int start, int length, uint value) {
			// Writing stops one slot before the end of attrs, so the terminator slot is never
			// overwritten. A zero or negative length writes nothing.
			while (length-- > 0 && start < attrs.Length - 1) {
				attrs[start++] = value;
			} // if
		} // memset()

		/// <summary>Colorize the given line and retrun info about next line state.</summary>
		/// <param name="line">Collorize this line.</param>
		/// <param name="length">The lenght of the line?</param>
		/// <param name="ptr">Pointer to the line content.</param>
		/// <param name="state">Last state.</param>
		/// <param name="attrs">Attributes of the line to fill.</param>
		public override int ColorizeLine(int line, int length, IntPtr ptr, int state, uint[] attrs) {
			// Cannot modify the string - It is private to the call.
			// This means .NET will excercise the garbage collector.

			if (attrs == null) {
				return state;
			} // if
			// attrs holds length + 1 slots; the slot past the last character is cleared.
			attrs[length] = 0;

			Source source = GetSource();
			if (source == null) {
				memset(attrs, 0, length, 0);
				return state;
			} // if
			// Atoms come from the last parse and may lag the buffer, so colours can be briefly
			// stale.
			List<Atom> atoms = source.Script.AllAtoms;

			// Get Starting Position.
			int position;
			Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(Buffer.GetPositionOfLine(line, out position));
			// Locates the atom at or around the line's first character. With no atom after it, the
			// line gets the default colour.
			Atom.HitTest hit = Atom.GetHitTest(atoms, position);
			if (hit.Type == Atom.HitTest.EType.None || (hit.Type == Atom.HitTest.EType.Before && hit.Atom2 == null)) {
				memset(attrs, 0, length, 0);
				return state;
			} // if


			/* 
			 * Subtle issue:
			 *		The model may not be 100% consistent with the file contents.
			 *		Specifically, consider these scenarios:
			 *			- Several change events have occurred, but the background thread has not caught up.
			 *			- Same, but the background thread has completed reparse, and is in the process of switching to
			 *			  a new model.
			 * 
			 *		Obtaining the model, and therefore the reference to atoms can happen at various points in either
			 *		of the above scenarios, therefore the model we obtain can be out-of-whack with the data inside it,
			 *		yielding a not-up-to-date colorization.
			 */

			// Rough tokenizing.
			int			column = 0;
			// IndexOf is a linear search over all atoms for each line.
			int			index  = atoms.IndexOf(hit.Atom2);
			if (hit.Type == Atom.HitTest.EType.Inside) {
				// A line starting inside an atom first colours the atom's remainder. Atom at 100
				// with length 30, line at 120: 10 columns.
				column	= hit.Atom2.Position + hit.Atom2.Length - position;
				if (hit.Atom2.ColorFamily != ColorFamily.Text) {
					// 1 + ColorIndex selects the 1-based colorable item; 0 leaves the default
					// colour. Text atoms keep the default.
					memset(attrs, 0, column, 1 + (uint) hit.Atom2.ColorIndex);
				} // if
				position += column;
				index++;
			} // if

			while (column < length) {
				// Get next atom and determine length.
				if (index >= atoms.Count) {
					// Past the last atom, the rest of the line is default colour.
					memset(attrs, column, length - column, 0);
					return state;
				} // if

				Atom nextAtom = atoms[index++];
				int len = nextAtom.Position - position;
				// The gap between the previous atom and this one gets the default colour.
				memset(attrs, column, len, 0);
				column	 += len;
				position += len;

				len = nextAtom.Length;
				if (nextAtom.ColorFamily != ColorFamily.Text) {
					memset(attrs, column, len, 1 + (uint) nextAtom.ColorIndex);
				} // if
				// An atom running past the line end pushes column past length and ends the loop;
				// memset bounds the writes.
				column   += len;
				position += len;
			} // while

			return state;
		} // ColorizeLine()

		/// <summary>Returns information about the tokens contained in the last line parsed.</summary>
		/// <param name="buffer">Text lines buffer.</param>
		/// <param name="line">Line number.</param>
		/// <param name="colorState">IVsTextColorState interface</param>
		public override TokenInfo[] GetLineInfo(IVsTextLines buffer, int line, IVsTextColorState colorState) {
			int length;
			// Any buffer query failure yields null, meaning no token info for this line.
			if (ErrorHandler.Failed(Buffer.GetLengthOfLine(line, out length))) {
				return null;
			} // if
			int position;
			if (ErrorHandler.Failed(Buffer.GetPositionOfLine(line, out position))) {
				return null;
			} // if
			Source source = LanguageService.GetSource(Buffer) as Source;
			if (source == null) {
				return null;
			} // if

			List<Atom> atoms = source.Script.AllAtoms;

			// Get Starting Position.
			Atom.HitTest hit = Atom.GetHitTest(atoms, position);
			if (hit.Type == Atom.HitTest.EType.None || (hit.Type == Atom.HitTest.EType.Before && hit.Atom2 == null)) {
				return null;
			} // if
			string text;
			if (ErrorHandler.Failed(Buffer.GetLineText(line, 0, line, length, out text))) {
				return null;
			} // if

			// The trigger character depends on the element at the line start. Inside a body script
			// '<' wins over the directive space.
			char trigger  = '\0';
			TokenType triggerType = TokenType.Unknown;
			if (hit.Atom1 != null) {
				if (hit.Atom1.Element is Template
				 || hit.Atom1.Element is Import
				 || hit.Atom1.Element is Reference
				 || hit.Atom1.Element is Include
				 || hit.Atom1.Element is Method
				 || hit.Atom1.Element is MethodParameter) {
					trigger = ' ';
					triggerType = TokenType.Delimiter;
				} // if
				BodyScript scriptBody = hit.Atom1.Element.GetElementOfType<BodyScript>();
				if (scriptBody != null) {
					trigger = '<';
					triggerType = TokenType.Identifier;
				} // if
			} // if

			List<TokenInfo> tokens = new List<TokenInfo>();
			// Rough lexer.
			position = 0;
			// Each trigger character becomes a zero-width token that fires member select, which
			// opens completion.
			while (length-- > 0) {
				if (text[position] == trigger) {
					TokenInfo token = new TokenInfo(position, position, triggerType);
					token.Trigger = TokenTriggers.MemberSelect;
					tokens.Add(token);
				} // if
				position++;
			} // while
			return tokens.ToArray();
		} // GetLineInfo()

		#region IVsColorizer2 Members

		/// <summary>
		/// Prepares the source before a colorization pass starts.
		/// </summary>
		int IVsColorizer2.BeginColorization() {
			Source source = GetSource();
			if (source == null) {
				return VSConstants.S_OK;
			} // if

			// Reset the parser cache at most every X seconds.
			if (DateTime.Now > source.LastIncrement.AddSeconds(10)) {
				source.LastIncrement = DateTime.Now;
				source.ChangeCount++;
				source.LastParseTime = 0;
			} // if

			// This will cause the embedded colorizers to construct their minimal model and colorize themselves
			// but it is too dangerous to do all the embedded colorizers at once here because we could block for a lng time.
			// Instead, start up the colorizers for now and let them catch up later on OnIdle.
			IVsContainedLanguageHost host = source as IVsContainedLanguageHost;
			// Only a source that hosts contained languages has a secondary buffer to prepare.
			if (host != null) {
				host.EnsureSecondaryBufferReady();
			} // if
			return VSConstants.S_OK;
		} // IVsColorizer2.BeginColorization()

		int IVsColorizer2.EndColorization() {
			return VSConstants.S_OK;
		} // IVsColorizer2.EndColorization()
		#endregion
	} // class Colorizer
} // namespace Jalrovel.Reegenerator.VsPackage.LanguageService
