namespace Jalrovel.Reegenerator.VsPackage
{
}
