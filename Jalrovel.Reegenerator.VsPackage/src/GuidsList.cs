using System;

namespace Jalrovel.Reegenerator.VsPackage
{
	/// <summary>
	/// Helper class that exposes all GUIDs used across VS Integration Package.
	/// </summary>
	internal static class GuidsList
	{
        /// <summary>
        /// Must match the bitmap GUID declared in the command table.
        /// </summary>
        public static readonly Guid guidGenericCmdBmp = new Guid("{0A4C51BD-3239-4370-8869-16E0AE8C0A46}");
	};
}
