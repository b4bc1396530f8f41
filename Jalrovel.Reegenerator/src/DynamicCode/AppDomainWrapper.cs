namespace Jalrovel.Reegenerator.DynamicCode
{
    using System;

    /// <summary>
    /// A throw-away AppDomain, based in Reegenerator's folder: assemblies loaded in it (renderer libraries being
    /// inspected) are released when it is disposed, so that they can be rebuilt.
    /// </summary>
    public class AppDomainWrapper : IDisposable
    {
        private AppDomain domain;

        public AppDomainWrapper()
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = Constants.ReegeneratorDir,
            };
            domain = AppDomain.CreateDomain("Reegenerator " + Guid.NewGuid().ToString("N"), null, setup);
        }

        /// <summary> Creates an instance of <typeparamref name="T"/> in the domain and gives a proxy to it. </summary>
        public T CreateInstanceAndUnwrap<T>() where T : MarshalByRefObject
        {
            return (T)domain.CreateInstanceFromAndUnwrap(typeof(T).Assembly.Location, typeof(T).FullName);
        }

        public void Dispose()
        {
            if (domain != null)
            {
                AppDomain.Unload(domain);
                domain = null;
            }
        }
    }
}
