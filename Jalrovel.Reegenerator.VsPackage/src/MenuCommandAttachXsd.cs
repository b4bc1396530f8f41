/*
 * Adds a Solution Explorer command that attaches the XSD code renderer to an .xsd item that does
 * not carry a renderer directive yet. QueryVisible shows the command only when the item's
 * DirectivesManager allows attach but not detach, the item is in-project capable and its extension
 * matches .xsd. OnClick then builds one attach record holding a single renderer with fixed
 * properties and hands it to DirectivesManager.Attach with the CustomTool trigger.
 */
namespace Jalrovel.Reegenerator.VsPackage
{
    using System;

    using Jalrovel.Reegenerator.Wrappers;
    using Jalrovel.Reegenerator.VsPackage.UI;
    using Jalrovel.Reegenerator.Generators;
    using System.Collections.Generic;
    using Jalrovel.Reegenerator.Generators.Xsd;

    //-------------------------------------------------------------------------
    internal class MenuCommandAttachXsd : MenuCommandSolutionExplorerBase
    {
        //---------------------------------------------------------------------
        // Constructors.
        internal MenuCommandAttachXsd(VsPackage vsPackage) : this(vsPackage, PkgCmdIDList.cmdidAttachXsd, false)
        {
        }

        /// <summary>
        /// Callers choose the command id and enabled-state behaviour, but the literal true is
        /// always passed on to the base whatever they supply.
        /// </summary>
        internal MenuCommandAttachXsd(VsPackage vsPackage, PkgCmdIDList commandId, bool useEnabledState)
            : base(vsPackage, commandId, true, useEnabledState)
        {
        }

        //---------------------------------------------------------------------
        internal override bool QueryVisible(ProjectItem projectItem, System.EventArgs args)
        {
            // Check if attach possible.
            return projectItem.DirectivesManager.AttachPossible
                   && projectItem.InProjectFileCapable
                   && Extensions.ExtensionEquivalent(projectItem.Extension, ".xsd")
                   && !projectItem.DirectivesManager.DetachPossible;
        }

        /// <summary>
        /// Builds the record from the top down. Each list is created before anything is added to
        /// it, so none of the Add calls meets a null list.
        /// </summary>
        internal override void OnClick(ProjectItem projectItem, System.EventArgs args)
        {
            // Build the attach info.
            RgenAttachInfo attachInfo = new RgenAttachInfo();
            attachInfo.AttachedRenderers = new List<RgenAttachedRenderer>();
            attachInfo.ExecutionTrigger = ExecutionTrigger.CustomTool;

            // Add new attached renderer.
            RgenAttachedRenderer attachedRenderer = new RgenAttachedRenderer();
            attachedRenderer.Properties = new List<RgenAttachedRendererProperty>();
            attachInfo.AttachedRenderers.Add(attachedRenderer);

            // Set the properties.
            attachedRenderer.ClassName = typeof(Generators.Xsd.CodeRenderer).FullName;
            // ItemElementName says what kind of value Item holds; with AssemblyPath, Item below is
            // read as the path of the assembly that contains CodeRenderer.
            attachedRenderer.ItemElementName = ItemChoiceType.AssemblyPath;
            // The $(ReegeneratorDir) token is stored as literal text; nothing here expands it.
            attachedRenderer.Item = "$(ReegeneratorDir)\\Jalrovel.Reegenerator.dll";
            // Names and values are plain strings, so "true" and "false" are text the renderer must
            // interpret, and a misspelled name is not caught at this point.
            attachedRenderer.Properties.Add(new RgenAttachedRendererProperty() { Name = "GenerateArraysAsLists", Value = "true" });
            attachedRenderer.Properties.Add(new RgenAttachedRendererProperty() { Name = "GenerateInternalClasses", Value = "false" });
            attachedRenderer.Properties.Add(new RgenAttachedRendererProperty() { Name = "RemoveClassesForIncludedSchemas", Value = "true" });
            attachedRenderer.Properties.Add(new RgenAttachedRendererProperty() { Name = "RemoveDebuggerAttribute", Value = "true" });
            attachedRenderer.Properties.Add(new RgenAttachedRendererProperty() { Name = "GenerateFactoryClass", Value = "true" });
            attachedRenderer.Properties.Add(new RgenAttachedRendererProperty() { Name = "DoNotGenerateDoCreate", Value = "false" });

            // Attach.
            projectItem.DirectivesManager.Attach(attachInfo);
        }
    }
}
