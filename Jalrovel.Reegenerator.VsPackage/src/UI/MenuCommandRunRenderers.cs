/*
 * Runs the renderers of each selected project item through its DirectivesManager, and the base
 * class allows multiple selection. OnClick times the run. Only for items with no CustomTool set,
 * it logs the elapsed time through VsPackage.LogGeneratorExecution under a fresh execution Guid.
 * Visibility comes from RunPossible.
 */
namespace Jalrovel.Reegenerator.VsPackage.UI
{
    #region Usings

    using System;
    using System.Diagnostics;
    using Generators.Renderer;

    #endregion

    internal class MenuCommandRunRenderers : MenuCommandSolutionExplorerBase
    {
        internal MenuCommandRunRenderers(VsPackage vsPackage)
            : this(vsPackage, PkgCmdIDList.cmdidRunRenderers, false)
        {
        }

        internal MenuCommandRunRenderers(VsPackage vsPackage, PkgCmdIDList commandId, bool useEnabledState) : base(vsPackage, commandId, true, useEnabledState)
        {
        }

        internal override void OnClick(Wrappers.ProjectItem projectItem, EventArgs args)
        {
            var executionGuid = Guid.NewGuid();
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                projectItem.DirectivesManager.Run();
                stopWatch.Stop();
                if (string.IsNullOrEmpty(projectItem.CustomTool))
                {
                    VsPackage.LogGeneratorExecution(executionGuid, "RunRenders", projectItem, stopWatch.Elapsed, null);
                }
            }
            catch (Exception exception)
            {
                // A failed run is also logged, with its exception and elapsed time, and then
                // rethrown unchanged so the caller still sees it.
                stopWatch.Stop();
                if (string.IsNullOrEmpty(projectItem.CustomTool))
                {
                    VsPackage.LogGeneratorExecution(executionGuid, "RunRenders", projectItem, stopWatch.Elapsed, exception);
                }
                throw;
            }
        }

        internal override bool QueryVisible(Wrappers.ProjectItem projectItem, EventArgs args)
        {
            return new DirectivesManager(projectItem).RunPossible;
        }
    }
}
