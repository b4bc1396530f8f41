/*
 * Exports the package version through MEF as IPackageVersionService, and every call returns the
 * same static Version, 2010.0.0.0.
 */
using System;
using System.ComponentModel.Composition;

namespace Jalrovel.Reegenerator.VsPackage
{
   [Export(typeof(IPackageVersionService))]
   public class PackageVersionService : IPackageVersionService
   {
      private static Version Version = new Version(2010, 0, 0, 0);

      Version IPackageVersionService.GetVersion()
      {
         return PackageVersionService.Version;
      }
   }
}
