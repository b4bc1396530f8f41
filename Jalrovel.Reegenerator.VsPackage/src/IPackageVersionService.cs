namespace Jalrovel.Reegenerator.VsPackage
{
    using System;

    /// <summary> Gives the version of the package (exported through MEF). </summary>
    public interface IPackageVersionService
    {
        Version GetVersion();
    }
}
