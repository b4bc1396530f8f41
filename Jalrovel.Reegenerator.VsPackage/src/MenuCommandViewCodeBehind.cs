/*
 * View-code command that uses "rgt" as the middle part, so T.rgt maps to T.rgt.cs in a C# project;
 * the one-argument constructor supplies cmdidViewCodeBehind.
 */
namespace Jalrovel.Reegenerator.VsPackage
{
    internal class MenuCommandViewCodeBehind : MenuCommandViewCode
    {
		internal MenuCommandViewCodeBehind(VsPackage vsPackage) : this(vsPackage, PkgCmdIDList.cmdidViewCodeBehind, false)
        {
        }
        
        //---------------------------------------------------------------------
        internal MenuCommandViewCodeBehind(VsPackage vsPackage, PkgCmdIDList commandId, bool useEnabledState) 
            : base(vsPackage, commandId, "rgt", useEnabledState)
        {
        }
    }
}
