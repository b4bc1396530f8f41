/*
 * Turns the project item's XSD file into CodeDOM classes and writes them to Output in the
 * project's language. The schema is read, then compiled in an XmlSchemaSet so that includes and
 * imports are resolved. XmlSchemaImporter maps each top-level element and named complex type, and
 * XmlCodeExporter adds the classes to one namespace. Classes for other schemas are removed if that
 * option is set, each remaining class goes through Adjust, and a factory class is added last. The
 * element mappings gathered during import become the factory's Create methods.
 */
namespace Jalrovel.Reegenerator.Generators.Xsd
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// The built-in XSD renderer: generates serializable classes for the elements and types of the XML schema it is
    /// attached to, through System.Xml.Serialization's XmlSchemaImporter and XmlCodeExporter.
    /// </summary>
    [CodeRenderer(DisplayName = "Xsd", Description = "Generates serializable classes from an XML schema.")]
    public class CodeRenderer : Generators.CodeRenderer
    {
        public CodeRenderer()
        {
            // The constructor gives the properties the same values as their DefaultValue
            // attributes.
            GenerateArraysAsLists = true;
            RemoveClassesForIncludedSchemas = true;
            RemoveDebuggerAttribute = true;
            GenerateFactoryClass = true;
        }

        [DefaultValue(true), Category("Code"), Description("Collections are List<T> instead of arrays.")]
        public bool GenerateArraysAsLists { get; set; }

        [DefaultValue(false), Category("Code"), Description("The classes are internal instead of public.")]
        public bool GenerateInternalClasses { get; set; }

        [DefaultValue(true), Category("Code"), Description("Types defined by included or imported schemas are left to those schemas' own code.")]
        public bool RemoveClassesForIncludedSchemas { get; set; }

        [DefaultValue(true), Category("Code"), Description("No DebuggerStepThrough attribute on the classes.")]
        public bool RemoveDebuggerAttribute { get; set; }

        [DefaultValue(true), Category("Factory"), Description("A factory class with a Create method for each root element's class.")]
        public bool GenerateFactoryClass { get; set; }

        [DefaultValue(false), Category("Factory"), Description("The factory's Create methods call no DoCreate partial method.")]
        public bool DoNotGenerateDoCreate { get; set; }

        public override RenderResults Render()
        {
            XmlSchema schema;
            using (XmlReader reader = XmlReader.Create(ProjectItem.FullPath))
            {
                schema = XmlSchema.Read(reader, null);
            }
            var set = new XmlSchemaSet { XmlResolver = new XmlUrlResolver() };
            set.Add(schema);
            // Compile resolves includes and imports through the XmlUrlResolver, so set.Schemas()
            // afterwards holds those schemas as well as this one.
            set.Compile();
            var schemas = new XmlSchemas();
            foreach (XmlSchema s in set.Schemas())
            {
                schemas.Add(s);
            }

            // The importer sees every schema, so references to types from included schemas resolve
            // even when only this file's items are exported.
            var importer = new XmlSchemaImporter(schemas);
            var codeNamespace = new CodeNamespace(ProjectItem.Namespace);
            var exporter = new XmlCodeExporter(codeNamespace);
            IEnumerable<XmlSchema> sources = RemoveClassesForIncludedSchemas ? new[] { schema } : set.Schemas().Cast<XmlSchema>();
            var rootTypes = new List<string>();
            foreach (XmlSchema source in sources)
            {
                foreach (XmlSchemaElement element in source.Elements.Values)
                {
                    // Each top-level element's class name is recorded as a root type for the
                    // factory.
                    XmlTypeMapping mapping = importer.ImportTypeMapping(element.QualifiedName);
                    exporter.ExportTypeMapping(mapping);
                    rootTypes.Add(mapping.TypeName);
                }
                // Only named complex types are exported directly; other types come in only when
                // something being exported refers to them.
                foreach (XmlSchemaType type in source.SchemaTypes.Values.OfType<XmlSchemaComplexType>())
                {
                    exporter.ExportTypeMapping(importer.ImportSchemaType(type.QualifiedName));
                }
            }

            if (RemoveClassesForIncludedSchemas)
            {
                // Holds the names of elements and types declared at the top level of this file.
                // NameOf returns null for other items, and those are dropped.
                var own = new HashSet<string>(schema.Items.OfType<XmlSchemaAnnotated>().Select(NameOf).Where(n => n != null));
                // Classes are matched by the schema name read from their attributes, because a
                // generated class name can differ from it. For example, a class for an Address
                // type declared in an included file is removed. ToList copies the matches before
                // removing them from the collection being enumerated.
                foreach (CodeTypeDeclaration type in codeNamespace.Types.Cast<CodeTypeDeclaration>().Where(t => !own.Contains(SchemaNameOf(t))).ToList())
                {
                    codeNamespace.Types.Remove(type);
                }
            }
            foreach (CodeTypeDeclaration type in codeNamespace.Types)
            {
                Adjust(type);
            }
            CodeDomProvider provider = ProjectItem.Project.CodeDomProvider;
            if (GenerateFactoryClass)
            {
                // The factory covers only root types whose classes survived the removal. Distinct
                // stops two elements with the same class name from producing duplicate Create
                // methods.
                codeNamespace.Types.Add(Factory(provider, rootTypes.Distinct().Where(n => codeNamespace.Types.Cast<CodeTypeDeclaration>().Any(t => t.Name == n))));
            }

            // BracingStyle "C" puts braces on their own lines.
            provider.GenerateCodeFromNamespace(codeNamespace, Output, new CodeGeneratorOptions { BracingStyle = "C" });
            return GetResults();
        }

        private static string NameOf(XmlSchemaAnnotated item)
        {
            // Returns null for items that are neither an element nor a type, or that have no name.
            return (item as XmlSchemaElement)?.Name ?? (item as XmlSchemaType)?.Name;
        }

        /// <summary> The schema name of a generated class: from its XmlType or XmlRoot attribute, else its own name. </summary>
        private static string SchemaNameOf(CodeTypeDeclaration type)
        {
            // Takes the positional argument, or TypeName or ElementName, and uses the first string
            // value found. For example, [XmlType("order")] on class Order1 gives "order"; an
            // attribute carrying only Namespace falls back to the class name.
            string name = type.CustomAttributes.Cast<CodeAttributeDeclaration>()
                .Where(a => a.Name.EndsWith("XmlTypeAttribute") || a.Name.EndsWith("XmlRootAttribute"))
                .SelectMany(a => a.Arguments.Cast<CodeAttributeArgument>())
                .Where(a => a.Name == string.Empty || a.Name == "TypeName" || a.Name == "ElementName")
                .Select(a => (a.Value as CodePrimitiveExpression)?.Value as string)
                .FirstOrDefault(n => n != null);
            return name ?? type.Name;
        }

        private void Adjust(CodeTypeDeclaration type)
        {
            if (GenerateInternalClasses)
            {
                // The visibility bits are cleared before NotPublic is set, so no earlier Public
                // flag survives.
                type.TypeAttributes = (type.TypeAttributes & ~TypeAttributes.VisibilityMask) | TypeAttributes.NotPublic;
            }
            if (RemoveDebuggerAttribute)
            {
                // ToList copies the matching attributes before they are removed from the
                // collection.
                foreach (CodeAttributeDeclaration attribute in type.CustomAttributes.Cast<CodeAttributeDeclaration>().Where(a => a.Name.EndsWith("DebuggerStepThroughAttribute")).ToList())
                {
                    type.CustomAttributes.Remove(attribute);
                }
            }
            if (GenerateArraysAsLists)
            {
                foreach (CodeTypeMember member in type.Members)
                {
                    CodeTypeReference memberType = (member as CodeMemberField)?.Type ?? (member as CodeMemberProperty)?.Type;
                    // Only single-rank arrays are changed, and byte arrays are left alone because
                    // XmlSerializer maps them to binary schema types. Only the member's declared
                    // type changes, to List<T> of the same element type.
                    if (memberType != null && memberType.ArrayRank == 1 && memberType.ArrayElementType.BaseType != typeof(byte).FullName)
                    {
                        var list = new CodeTypeReference(typeof(List<>));
                        list.TypeArguments.Add(memberType.ArrayElementType);
                        if (member is CodeMemberField)
                        {
                            ((CodeMemberField)member).Type = list;
                        }
                        else
                        {
                            ((CodeMemberProperty)member).Type = list;
                        }
                    }
                }
            }
        }

        /// <summary> A partial factory class with a Create method per root class, each calling a DoCreate partial method unless asked not to. </summary>
        private CodeTypeDeclaration Factory(CodeDomProvider provider, IEnumerable<string> rootTypes)
        {
            // The DoCreate declarations are written as raw snippets, so the language has to be
            // known; this assumes the extension is given without a dot.
            bool vb = provider.FileExtension.Equals("vb", StringComparison.OrdinalIgnoreCase);
            // Named after the schema file, so "Orders.xsd" gives a partial sealed class named
            // OrdersFactory.
            var factory = new CodeTypeDeclaration(Path.GetFileNameWithoutExtension(ProjectItem.Name) + "Factory")
            {
                IsPartial = true,
                TypeAttributes = (GenerateInternalClasses ? TypeAttributes.NotPublic : TypeAttributes.Public) | TypeAttributes.Sealed,
            };
            foreach (string name in rootTypes)
            {
                // For a root class Order this produces a public static CreateOrder that creates
                // value, calls DoCreate(value) and returns value.
                var create = new CodeMemberMethod
                {
                    Name = "Create" + name,
                    Attributes = MemberAttributes.Public | MemberAttributes.Static,
                    ReturnType = new CodeTypeReference(name),
                };
                create.Statements.Add(new CodeVariableDeclarationStatement(name, "value", new CodeObjectCreateExpression(name)));
                if (!DoNotGenerateDoCreate)
                {
                    create.Statements.Add(new CodeMethodInvokeExpression(null, "DoCreate", new CodeVariableReferenceExpression("value")));
                    // One partial DoCreate overload is written per root type. If no other part
                    // implements it, the compiler removes the call.
                    factory.Members.Add(new CodeSnippetTypeMember(vb
                        ? string.Format("    Partial Private Shared Sub DoCreate(value As {0}){1}    End Sub{1}", name, Environment.NewLine)
                        : string.Format("    static partial void DoCreate({0} value);{1}", name, Environment.NewLine)));
                }
                create.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("value")));
                factory.Members.Add(create);
            }
            return factory;
        }
    }
}
