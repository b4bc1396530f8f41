// Stand-in for Visual Studio's editor (not a rebuild of it): WPF is absent under Mono, yet the editor's interfaces
// name a few WPF types in their signatures (IWpfTextView.VisualElement and Background, Completion.IconSource). When
// PresentationCore or PresentationFramework is asked for, an in-memory assembly holding just those type names is
// given, so that the editor's interfaces, IntelliSense classes and MPF's task list code load. No WPF object is made.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Reflection.Emit;

    public static class WpfTypes
    {
        private static readonly Dictionary<string, string[]> Names = new Dictionary<string, string[]>
        {
            { "PresentationCore", new[] { "System.Windows.Media.ImageSource", "System.Windows.Media.Brush" } },
            { "PresentationFramework", new[] { "System.Windows.FrameworkElement", "System.Windows.Window" } },
        };

        private static readonly Dictionary<string, Assembly> Made = new Dictionary<string, Assembly>();

        private static bool installed;

        /// <summary> Installs the resolver once; call it before any method that names an editor type runs. </summary>
        public static void Install()
        {
            lock (Made)
            {
                if (!installed)
                {
                    installed = true;
                    AppDomain.CurrentDomain.AssemblyResolve += Resolve;
                }
            }
        }

        private static Assembly Resolve(object sender, ResolveEventArgs e)
        {
            string name = new AssemblyName(e.Name).Name;
            lock (Made)
            {
                Assembly assembly;
                if (!Made.TryGetValue(name, out assembly) && Names.ContainsKey(name))
                {
                    var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
                    ModuleBuilder module = builder.DefineDynamicModule(name);
                    foreach (string type in Names[name])
                    {
                        module.DefineType(type, TypeAttributes.Public | TypeAttributes.Abstract).CreateType();
                    }
                    if (name == "PresentationFramework")
                    {
                        DefineThemeInfo(module);
                        DefineApplication(module);
                    }
                    Made[name] = assembly = builder;
                }
                return assembly;
            }
        }

        /// <summary>
        /// Application, whose Current is null: there is no WPF application here, so MPF's ThreadHelper finds no UI
        /// thread dispatcher (ThreadHelper.CheckAccess is false) and MPF's task providers still refresh.
        /// </summary>
        private static void DefineApplication(ModuleBuilder module)
        {
            TypeBuilder application = module.DefineType("System.Windows.Application", TypeAttributes.Public);
            MethodBuilder current = application.DefineMethod("get_Current", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, application, Type.EmptyTypes);
            ILGenerator il = current.GetILGenerator();
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ret);
            application.DefineProperty("Current", PropertyAttributes.None, application, Type.EmptyTypes).SetGetMethod(current);
            application.CreateType();
        }

        /// <summary> ThemeInfoAttribute(ResourceDictionaryLocation, ResourceDictionaryLocation), which WPF assemblies carry. </summary>
        private static void DefineThemeInfo(ModuleBuilder module)
        {
            EnumBuilder location = module.DefineEnum("System.Windows.ResourceDictionaryLocation", TypeAttributes.Public, typeof(int));
            location.DefineLiteral("None", 0);
            location.DefineLiteral("SourceAssembly", 1);
            location.DefineLiteral("ExternalAssembly", 2);
            Type locationType = location.CreateType();
            TypeBuilder attribute = module.DefineType("System.Windows.ThemeInfoAttribute", TypeAttributes.Public, typeof(Attribute));
            ILGenerator il = attribute.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { locationType, locationType }).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(Attribute).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null));
            il.Emit(OpCodes.Ret);
            attribute.CreateType();
        }
    }
}
