using System;
using System.Diagnostics;
using System.Text;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary> Trace listener that appends to a string builder and calls back after each write, so that a view can show the log. </summary>
    internal class StringBuilderTraceListener : TraceListener
    {
        private readonly StringBuilder builder;
        private readonly Action written;

        public StringBuilderTraceListener(StringBuilder builder, Action written)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }
            this.builder = builder;
            this.written = written;
        }

        public override void Write(string message)
        {
            lock (builder)
            {
                builder.Append(message);
            }
            if (written != null)
            {
                written();
            }
        }

        public override void WriteLine(string message)
        {
            Write(message + Environment.NewLine);
        }
    }
}
