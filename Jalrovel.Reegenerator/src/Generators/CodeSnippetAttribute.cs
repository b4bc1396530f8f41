namespace Jalrovel.Reegenerator.Generators
{
    using System;

    /// <summary>
    /// Marks a renderer as a code snippet: run on the code at the editor's caret, its output goes into the document.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CodeSnippetAttribute : Attribute
    {
        /// <summary> Where a snippet's output goes. </summary>
        public enum ReplacementModes
        {
            ReplaceCurrentLine,
            InsertAfterCurrentLine,
            ReplaceSelecteedLines,
            ReplaceFile,
        }

        public ReplacementModes ReplacementMode { get; set; }

        /// <summary> The file extensions the snippet applies to; null for any. </summary>
        public string ExtensionRegularExpression { get; set; }

        /// <summary> The anchors (the word at the caret or the selection) the snippet applies to; null for any. </summary>
        public string CodeAnchorExpression { get; set; }
    }
}
