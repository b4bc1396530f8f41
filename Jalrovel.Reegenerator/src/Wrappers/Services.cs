namespace Jalrovel.Reegenerator.Wrappers
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio.Shell.Interop;
    using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

    /// <summary>
    /// Reaches Visual Studio's services through the DTE's OLE service provider, so that the wrappers need no package.
    /// </summary>
    internal static class Services
    {
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        /// <summary> Gives the service registered under <paramref name="serviceType"/> as <typeparamref name="T"/>, or null. </summary>
        internal static T Get<T>(object serviceProvider, Type serviceType) where T : class
        {
            return Get<T>(serviceProvider, serviceType.GUID);
        }

        /// <summary> Gives the service registered under <paramref name="sid"/> as <typeparamref name="T"/>, or null. </summary>
        internal static T Get<T>(object serviceProvider, Guid sid) where T : class
        {
            var provider = serviceProvider as IOleServiceProvider;
            if (provider == null)
            {
                return null;
            }

            Guid iid = IID_IUnknown;
            IntPtr unknown;
            if (provider.QueryService(ref sid, ref iid, out unknown) != 0 || unknown == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                return Marshal.GetObjectForIUnknown(unknown) as T;
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        internal static IVsSolution GetSolution(EnvDTE.DTE dte)
        {
            return Get<IVsSolution>(dte, typeof(SVsSolution));
        }

        /// <summary> Gives the hierarchy of a project, or null. </summary>
        internal static IVsHierarchy GetHierarchy(EnvDTE.Project project)
        {
            IVsHierarchy hierarchy;
            IVsSolution solution = GetSolution(project.DTE);
            if (solution == null || solution.GetProjectOfUniqueName(project.UniqueName, out hierarchy) != 0)
            {
                return null;
            }
            return hierarchy;
        }
    }
}
