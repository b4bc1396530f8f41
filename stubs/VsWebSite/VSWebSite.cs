// Stand-in for Visual Studio's VsWebSite interop (not its code): a web site project's automation object
// (EnvDTE.Project.Object of a web site) and its assembly references, with the members the wizard base calls.
namespace VsWebSite
{
    public interface VSWebSite
    {
        AssemblyReferences References { get; }
    }

    public interface AssemblyReferences
    {
        /// <summary> Adds a reference to another project of the solution. </summary>
        AssemblyReference AddFromProject(EnvDTE.Project pProj);
    }

    public interface AssemblyReference
    {
        string Name { get; }
    }
}
