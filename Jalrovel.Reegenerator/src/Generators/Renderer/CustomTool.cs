namespace Jalrovel.Reegenerator.Generators.Renderer
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The renderer custom tool: runs the renderers attached to the item. The first one's output is the tool's output;
    /// each further one writes its own file beside the item.
    /// </summary>
    [ComVisible(true)]
    public class CustomTool : Generators.CustomTool
    {
        protected override string GetDefaultExtension()
        {
            return ProjectItem.DirectivesManager.FirstExtension;
        }

        protected override byte[] GenerateCode(string inputFileContent)
        {
            return ProjectItem.DirectivesManager.Render(false);
        }
    }
}
