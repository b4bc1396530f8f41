namespace Jalrovel.Reegenerator.Language
{
    using System.Collections.Generic;

    /// <summary>
    /// Converts between positions in the template text and 0-based line/column pairs, as the editor's text
    /// buffers do. "\r\n", "\n" and "\r" each end a line. The methods return an HRESULT: 0 (S_OK) or
    /// E_INVALIDARG when the position, line or column lies outside the text.
    /// </summary>
    public sealed class AnLex
    {
        private const int S_OK = 0;
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        private readonly List<int> lineStarts = new List<int> { 0 };

        /// <summary> The position after the last character of each line, line break excluded. </summary>
        private readonly List<int> lineEnds = new List<int>();

        internal AnLex(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\r' || c == '\n')
                {
                    lineEnds.Add(i);
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    lineStarts.Add(i + 1);
                }
            }
            lineEnds.Add(text.Length);
        }

        public int GetLineIndexOfPosition(int position, out int line, out int column)
        {
            line = column = 0;
            if (position < 0 || position > lineEnds[lineEnds.Count - 1])
            {
                return E_INVALIDARG;
            }
            int index = lineStarts.BinarySearch(position);
            line = index >= 0 ? index : ~index - 1;
            column = position - lineStarts[line];
            return S_OK;
        }

        public int GetPositionOfLineIndex(int line, int column, out int position)
        {
            position = 0;
            if (line < 0 || line >= lineStarts.Count || column < 0 || lineStarts[line] + column > lineEnds[line])
            {
                return E_INVALIDARG;
            }
            position = lineStarts[line] + column;
            return S_OK;
        }

        public int GetLineCount(out int lineCount)
        {
            lineCount = lineStarts.Count;
            return S_OK;
        }

        public int GetLengthOfLine(int line, out int length)
        {
            length = 0;
            if (line < 0 || line >= lineStarts.Count)
            {
                return E_INVALIDARG;
            }
            length = lineEnds[line] - lineStarts[line];
            return S_OK;
        }
    }
}
