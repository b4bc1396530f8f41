using System.Collections.Generic;
using System.Linq;
using Jalrovel.Reegenerator.DynamicCode;
using Jalrovel.Reegenerator.Generators;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary>
    /// Model of the snippet chooser: one row per snippet renderer, each checked on its own; the chosen one is the
    /// selected row, the first at the start.
    /// </summary>
    internal class ChooseSnippetModel : ChooseRenderersModel
    {
        private readonly IList<RenderTypeInfoModel> snippets;

        public ChooseSnippetModel(IList<RenderTypeInfoModel> snippets)
        {
            this.snippets = snippets ?? new List<RenderTypeInfoModel>();
            IndividualValidationOnly = true;
            SelectedRenderer = Renderers.FirstOrDefault();
        }

        public override RendererTypesLoader.RenderTypeInfo GetTypeInfo(RgenAttachedRenderer renderer)
        {
            return snippets.Select(s => s.TypeInfo).FirstOrDefault(t => t.FullName == renderer.ClassName);
        }

        /// <summary> Each snippet from its project (its path relative to the solution), with the defaults its type gives. </summary>
        protected override IEnumerable<ChooseRendererModel.ConstructorInfo> GetRenderers()
        {
            foreach (var snippet in snippets)
            {
                var renderer = new RgenAttachedRenderer
                {
                    ClassName = snippet.TypeInfo.FullName,
                    Item = snippet.ProjectPath,
                    ItemElementName = ItemChoiceType.ProjectPath,
                };
                renderer.SetValues(snippet.TypeInfo);
                yield return new ChooseRendererModel.ConstructorInfo { Renderer = renderer, TypeInfo = snippet.TypeInfo };
            }
        }

        public override bool IsValid
        {
            get { return SelectedRenderer != null && SelectedRenderer.IsValid; }
        }

        public override string ValidationMessage
        {
            get { return SelectedRenderer == null ? "No snippet chosen" : SelectedRenderer.ValidationMessage; }
        }
    }
}
