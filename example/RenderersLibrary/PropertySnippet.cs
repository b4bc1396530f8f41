namespace RenderersLibrary
{
    using Jalrovel.Reegenerator.Generators;

    /// <summary> A code snippet: the word "prop", selected in a C# file, becomes a property. </summary>
    [CodeSnippet(ReplacementMode = CodeSnippetAttribute.ReplacementModes.ReplaceSelecteedLines, ExtensionRegularExpression = @"\.cs$", CodeAnchorExpression = "^prop$")]
    public class PropertySnippet : CodeRenderer
    {
        public override RenderResults Render()
        {
            Output.Write("public int Value { get; set; }");
            return GetResults();
        }
    }
}
