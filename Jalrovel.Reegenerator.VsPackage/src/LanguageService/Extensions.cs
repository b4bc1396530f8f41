/*
 * Caches one parsed Script per text buffer. GetScript stores a single TextBufferScript in the
 * buffer's properties. Its Script property reparses the whole snapshot text only when the snapshot
 * version number differs from the last parse, and it does so under a lock so that concurrent
 * readers share one parse. EditingScript is a separately settable script that falls back to the
 * current Script when it is read while unset.
 */
using System;
using Microsoft.VisualStudio.Text;
using System.Linq.Expressions;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    internal class TextBufferScript
    {
        readonly ITextBuffer textBuffer;

        internal TextBufferScript(ITextBuffer textBuffer)
        {
            this.textBuffer = textBuffer;
        }

        Jalrovel.Reegenerator.Language.Script editingScript;

        internal Jalrovel.Reegenerator.Language.Script EditingScript
        {
            get
            {
                // Once it has been set or read, EditingScript no longer follows buffer edits;
                // assigning null makes the next read fetch the current Script again.
                return editingScript ??
                (editingScript = Script);
            }
            set
            {
                editingScript = value;
            }
        }

        private object lockScript = new object();

        int currentVersion;

        Jalrovel.Reegenerator.Language.Script script;

        internal Jalrovel.Reegenerator.Language.Script Script
        {
            get
            {
                lock (lockScript)
                {
                    int version = textBuffer.CurrentSnapshot.Version.VersionNumber;
                    if (script == null || currentVersion != version)
                    {
                        currentVersion = version;
                        script = Language.Script.FromTemplate(textBuffer.CurrentSnapshot.GetText());
                    }
                    return script;
                }
            }
        }
    }

    static class Extensions
    {
        internal static TextBufferScript GetScript(this ITextBuffer textBuffer)
        {
            return textBuffer.Properties.GetOrCreateSingletonProperty(() => new TextBufferScript(textBuffer));
        }
    }
}
