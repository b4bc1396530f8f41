namespace Jalrovel.Reegenerator.Generators.Web
{
    using System;
    using System.Linq;
    using NUglify;

    /// <summary> The built-in CSS minifier: the item's style sheet, minified (by NUglify). </summary>
    [CodeRenderer(DisplayName = "Minify CSS", Description = "Minifies the style sheet it is attached to.", DefaultExtension = ".min.css")]
    public class MinifyCss : CodeRenderer
    {
        public override RenderResults Render()
        {
            return Minify.Write(this, Uglify.Css(ProjectItem.GetCurrentContentAsString()));
        }
    }

    /// <summary> The built-in JavaScript minifier: the item's script, minified (by NUglify). </summary>
    [CodeRenderer(DisplayName = "Minify JavaScript", Description = "Minifies the script it is attached to.", DefaultExtension = ".min.js")]
    public class MinifyJavaScript : CodeRenderer
    {
        public override RenderResults Render()
        {
            return Minify.Write(this, Uglify.Js(ProjectItem.GetCurrentContentAsString()));
        }
    }

    internal static class Minify
    {
        /// <summary> The minified code, or the minifier's errors as an exception. </summary>
        internal static RenderResults Write(CodeRenderer renderer, UglifyResult result)
        {
            if (result.HasErrors)
            {
                throw new InvalidOperationException(string.Join(Environment.NewLine, result.Errors.Where(e => e.IsError)
                    .Select(e => string.Format("{0}({1},{2}): {3}", renderer.ProjectItem.Name, e.StartLine, e.StartColumn, e.Message))));
            }
            return new RenderResults(result.Code, renderer.Encoding);
        }
    }
}
