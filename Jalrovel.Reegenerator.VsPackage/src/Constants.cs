/*
 * Holds the package's fixed identifiers and settings in one static class. GUIDs are kept as
 * strings and as Guid fields parsed from those strings when the class first initializes. Product
 * details, resource numbers, the template language name and the template directory sit alongside
 * them, and nothing here changes at run time.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace Jalrovel.Reegenerator.VsPackage
{
    internal static class Constants
    {
        public const string ProductName = "Reegenerator";
        // Guids.
        public const string PackageGuid = "4CA7BBC7-363A-42af-A51E-741ED3462667";
        /// <summary>
        /// Each Guid field below is parsed from one of these strings, so editing a string changes
        /// both forms; a malformed string makes the Guid constructor throw when the class
        /// initializes.
        /// </summary>
        public const string CommandSetGuid = "6E6E3DB4-3B38-4f05-B3F2-3844530F5F8B";
        public const string ReegeneratorTemplateLanguageGuid = "F3ABBD52-ACDC-4b5b-8A6F-DF32ED0958B0";
        public const string EditorFactoryGuid = "D39EDC16-3290-4c9b-A60C-87008EB04270";


        #region Properties

        // Package Guid.
        public static readonly Guid guidPackage = new Guid(PackageGuid);

        // Command Guid.
        public static readonly Guid guidCommandSet = new Guid(CommandSetGuid);

        public static readonly Guid guidReegeneratorTemplateLanguage = new Guid(ReegeneratorTemplateLanguageGuid);
        #endregion

        // PLK Key.
        public const short PLKResourceID = 151;

        // Minimum Edition
        public const string MinEdition = "standard";

        // Product Version
        public const string ProductVersion = "2.0";

        // Company Name
        public const string CompanyName = "Jalrovel Limited";

        public const uint IconID = 400;
        public const uint BmpSplashID = 300;

        // Editor factory Guid
        public static readonly Guid guidEditorFactory = new Guid(EditorFactoryGuid);

        #region ReegeneratorTemplate language
        public const string TemplateLanguage = "ReegeneratorTemplate";
        /// <summary>
        /// Relative path, so it resolves against whatever base directory the caller uses.
        /// </summary>
        public const string TemplateDir = @"..\..\..\Reegenerator\Templates";
        #endregion
    }
}
