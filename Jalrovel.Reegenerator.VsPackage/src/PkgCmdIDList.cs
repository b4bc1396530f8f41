/*
 * Numeric identifiers for the package's menu commands.
 */
namespace Jalrovel.Reegenerator.VsPackage
{
    // Commands ID's.
    internal enum PkgCmdIDList
    {
        /// <summary>
        /// The first six values form their own consecutive run, from 0x2001 to 0x2006, apart from
        /// the other commands.
        /// </summary>
        cmdidMyCommand = 0x2001,
        cmdidMyGraph = 0x2002,
        cmdidMyZoom = 0x2003,
        cmdidDynamicTxt = 0x2004,
        cmdidDynVisibility1 = 0x2005,
        cmdidDynVisibility2 = 0x2006,
        /// <summary>
        /// Each command from here through cmdidToolsViewCodeGenerated pairs with a Tools variant
        /// offset by 0x800; for example, cmdidAttach is 0x110 and cmdidToolsAttach is 0x910. The
        /// 0x99x Tools entries have no such pair.
        /// </summary>
        cmdidManageRenderers = 0x100,
        cmdidToolsManageRenderers = 0x900,
        cmdidAttach = 0x110,
        cmdidToolsAttach = 0x910,
        cmdidAttachXsd = 0x111,
        cmdidToolsAttachXsd = 0x911,
        cmdidDetach = 0x112,
        cmdidToolsDetach = 0x912,
        cmdidDisable = 0x113,
        cmdidToolsDisable = 0x913,
        cmdidEnable = 0x114,
        cmdidToolsEnable = 0x914,
        cmdidDebug = 0x116,
        cmdidToolsDebug = 0x916,
        cmdidUpgrade = 0x117,
        cmdidToolsUpgrade = 0x917,
        cmdidRunRenderers = 0x118,
        cmdidToolsRunRenderers = 0x918,
        cmdidRunSnippet = 0x131,
        cmdidToolsRunSnippet = 0x931,
        cmdidViewCodeBehind = 0x140,
        cmdidToolsViewCodeBehind = 0x940,
        cmdidViewCodeGenerated = 0x150,
        cmdidToolsViewCodeGenerated = 0x950,
        cmdidToolsInstallationPath = 0x990,
        cmdidToolsStandaloneHelp = 0x991,
        cmdidToolsInstallIntegratedHelp = 0x992,
        cmdidToolsRegistration = 0x998,
        cmdidToolsWebsite = 0x999,
    };
}
