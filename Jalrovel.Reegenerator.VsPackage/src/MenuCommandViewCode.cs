/*
 * Menu command that, while an .rgt document is active, opens a file whose name is derived from it
 * in a code window. GetChild works out the derived path and looks the item up. QueryVisible shows
 * the command only if that lookup finds something, and OnClick repeats the same lookup before it
 * opens the file. Subclasses differ only in the Extension placed inside the derived name.
 */
namespace Jalrovel.Reegenerator.VsPackage
{
    using System;
    using System.IO;

	using EnvDTE;

    using Jalrovel.Reegenerator.Wrappers;
    using Jalrovel.Reegenerator.VsPackage.UI;
    using Jalrovel.Reegenerator.Generators;

    internal class MenuCommandViewCode : MenuCommandBase
    {
		/// <summary>
		/// Middle part of the derived name, given without dots; it sits between the .rgt base name
		/// and the project language's code extension.
		/// </summary>
		internal readonly string Extension;

        internal MenuCommandViewCode(VsPackage vsPackage, PkgCmdIDList commandId, string extension, bool useEnabledState)
                : base(vsPackage, commandId, useEnabledState)
        {
            this.Extension = extension;
        }
        
        //---------------------------------------------------------------------
		internal override bool QueryVisible(DTE dte, System.EventArgs args)
		{
            // Check if there is a file to display.
            return GetChild(dte) != null;
		}

		internal override void OnClick(DTE dte, System.EventArgs args)
		{
            // If children are visible
            EnvDTE.ProjectItem child = GetChild(dte);
			// GetChild is called again rather than reused from QueryVisible, so this check covers
			// the case where the item changed in between.
			if (child != null)
			{
                // Display the code file
                EnvDTE.Window codeWindow = child.Open(EnvDTE.Constants.vsViewKindCode);

                // Active the code windows.
				if (codeWindow != null)
				{
					codeWindow.Activate();
				}
			}
		}

        /// <summary>
        /// Example: with Extension "Designer", a C# project whose CodeDomProvider.FileExtension is
        /// "cs" and active item C:\p\T.rgt, ChangeExtension gives C:\p\T.Designer.cs. Returns null
        /// when there is no active document, when it cannot be wrapped, or when it is not .rgt.
        /// </summary>
        private EnvDTE.ProjectItem GetChild(DTE dte)
		{
            // If we are on a rgt file.
            if (dte.ActiveDocument != null)
            {
                Wrappers.ProjectItem projectItem = Wrappers.ProjectItem.FromProjectItem(dte.ActiveDocument.ProjectItem);

                if (projectItem != null && Extensions.ExtensionEquivalent(projectItem.Extension, ".rgt"))
                {
                    // Build the file name of the child node.
                    string childFullPath = System.IO.Path.ChangeExtension(projectItem.FullPath, 
                                                                          this.Extension + "." + projectItem.Project.CodeDomProvider.FileExtension);
                    return (Wrappers.ProjectItem.FindDteObject(projectItem.Solution, childFullPath, false));
                }
            }
            return null;
		}
    }
}
