namespace Jalrovel.Reegenerator.Generators
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// Base class of every renderer. The generated half of a template (RgenTemplate) derives from it and overrides
    /// <see cref="Render"/>; the hand-written half reads the item being rendered through <see cref="ProjectItem"/>.
    /// </summary>
    public abstract class CodeRenderer
    {
        private StringWriter output = new StringWriter();

        /// <summary> The project item the renderer runs on. </summary>
        public Wrappers.ProjectItem ProjectItem { get; set; }

        /// <summary> The encoding of the generated file. </summary>
        public Encoding Encoding { get; set; } = new UTF8Encoding(true);

        /// <summary> The text written so far. </summary>
        protected TextWriter Output
        {
            get { return output; }
        }

        /// <summary> Renders the output for <see cref="ProjectItem"/>. </summary>
        public abstract RenderResults Render();

        /// <summary> Gives the results of the text written to <see cref="Output"/> and starts a new output. </summary>
        protected RenderResults GetResults()
        {
            var results = new RenderResults(output.ToString(), Encoding);
            output = new StringWriter();
            return results;
        }
    }
}
