/*
 * View-code command that uses "Designer" as the middle part, so T.rgt maps to T.Designer.cs in a
 * C# project; the one-argument constructor supplies cmdidViewCodeGenerated.
 */
namespace Jalrovel.Reegenerator.VsPackage
{
    internal class MenuCommandViewCodeGenerated : MenuCommandViewCode
    {
		internal MenuCommandViewCodeGenerated(VsPackage vsPackage) : this(vsPackage, PkgCmdIDList.cmdidViewCodeGenerated, false)
        {
        }
        
        //---------------------------------------------------------------------
        internal MenuCommandViewCodeGenerated(VsPackage vsPackage, PkgCmdIDList commandId, bool useEnabledState) 
            : base(vsPackage, commandId, "Designer", useEnabledState)
        {
        }
    }
}
