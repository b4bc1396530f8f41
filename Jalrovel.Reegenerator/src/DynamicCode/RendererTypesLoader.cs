namespace Jalrovel.Reegenerator.DynamicCode
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Jalrovel.Reegenerator.Generators;

    /// <summary>
    /// Lists the renderers of an assembly: its public, concrete classes deriving from <see cref="CodeRenderer"/>, with
    /// what their attributes say and their settable properties. Made in an <see cref="AppDomainWrapper"/>'s domain so
    /// that the assembly is released afterwards.
    /// </summary>
    public class RendererTypesLoader : MarshalByRefObject, IDisposable
    {
        /// <summary> The renderers of the assembly at this path. </summary>
        public RenderTypeInfo[] GetRenderTypes(string assemblyPath)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(assemblyPath));
            ResolveEventHandler resolve = (sender, args) =>
            {
                string candidate = Path.Combine(directory, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
            };
            AppDomain.CurrentDomain.AssemblyResolve += resolve;
            try
            {
                Assembly assembly = Assembly.LoadFrom(assemblyPath);
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                return types.Where(t => t.IsPublic && t.IsClass && !t.IsAbstract && typeof(CodeRenderer).IsAssignableFrom(t))
                            .Select(t => new RenderTypeInfo(t)).ToArray();
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= resolve;
            }
        }

        public void Dispose()
        {
        }

        /// <summary> What a renderer class says about itself. </summary>
        [Serializable]
        public class RenderTypeInfo
        {
            public RenderTypeInfo(string fullName)
            {
                FullName = fullName;
                Properties = new List<Property>();
            }

            internal RenderTypeInfo(Type type) : this(type.FullName)
            {
                var renderer = type.GetCustomAttribute<CodeRendererAttribute>();
                if (renderer != null)
                {
                    DisplayName = renderer.DisplayName;
                    Description = renderer.Description;
                    DefaultExtension = renderer.DefaultExtension;
                    HideInDialog = renderer.HideInDialog;
                    RequiresGlobalServices = renderer.RequiresGlobalServices;
                }
                CodeSnippetAttribute = type.GetCustomAttribute<CodeSnippetAttribute>();
                Properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                 .Where(p => p.CanWrite && p.GetSetMethod() != null && p.DeclaringType != typeof(CodeRenderer) && p.GetIndexParameters().Length == 0)
                                 .Select(p => new Property(p)).ToList();
            }

            public string FullName { get; set; }

            public string DisplayName { get; set; }

            public string Description { get; set; }

            public string DefaultExtension { get; set; }

            public bool HideInDialog { get; set; }

            public bool RequiresGlobalServices { get; set; }

            public CodeSnippetAttribute CodeSnippetAttribute { get; set; }

            public List<Property> Properties { get; set; }

            /// <summary> A settable property of a renderer, which attached renderers give a value. </summary>
            [Serializable]
            public class Property
            {
                internal Property(PropertyInfo property)
                {
                    Name = property.Name;
                    TypeFullName = property.PropertyType.AssemblyQualifiedName;
                    var defaultValue = property.GetCustomAttribute<DefaultValueAttribute>();
                    // Values of the renderer's own types are passed as text: the caller's domain may not load them.
                    object value = defaultValue == null ? null : defaultValue.Value;
                    DefaultValue = value == null || value is string || value.GetType().IsPrimitive ? value : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                    MustBeSpecified = defaultValue == null;
                    Description = property.GetCustomAttribute<DescriptionAttribute>()?.Description;
                    Category = property.GetCustomAttribute<CategoryAttribute>()?.Category;
                    if (property.PropertyType.IsEnum)
                    {
                        ValuesList = string.Join(",", Enum.GetNames(property.PropertyType));
                    }
                }

                public string Name { get; set; }

                public object DefaultValue { get; set; }

                public string Description { get; set; }

                public string Category { get; set; }

                /// <summary> The property type's assembly-qualified name. </summary>
                public string TypeFullName { get; set; }

                /// <summary> True when the renderer gives no default, so that an attached renderer must give a value. </summary>
                public bool MustBeSpecified { get; set; }

                /// <summary> The allowed values, comma separated, when the property takes one of a list. </summary>
                public string ValuesList { get; set; }
            }
        }
    }
}
