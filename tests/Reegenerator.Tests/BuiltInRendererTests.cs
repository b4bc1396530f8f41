/*
 * Runs the renderers shipped in Jalrovel.Reegenerator.dll on files added to the example's
 * ClassLibrary: the XSD code renderer, whose output is then compiled, and the CSS and JavaScript
 * minifiers, including a script that fails to parse. Each case opens a fresh example, writes the
 * file, attaches the renderer by assembly path with the given properties and decodes the generated
 * bytes with the encoding the results carry.
 */
namespace Reegenerator.Tests
{
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.IO;
    using Jalrovel.Reegenerator.Generators;
    using Microsoft.CSharp;
    using VisualStudio;
    using Xunit;

    public class BuiltInRendererTests
    {
        /// <summary>
        /// One Order element with an int Id attribute and Line strings that may repeat; the
        /// repetition makes Line a collection, whose type GenerateArraysAsLists chooses.
        /// </summary>
        private const string Schema = @"<?xml version=""1.0""?>
<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"" targetNamespace=""urn:orders"" xmlns=""urn:orders"" elementFormDefault=""qualified"">
  <xs:element name=""Order"">
    <xs:complexType>
      <xs:sequence>
        <xs:element name=""Line"" type=""xs:string"" maxOccurs=""unbounded"" />
      </xs:sequence>
      <xs:attribute name=""Id"" type=""xs:int"" />
    </xs:complexType>
  </xs:element>
</xs:schema>";

        /// <summary> Adds a file to ClassLibrary and runs a built-in renderer of Jalrovel.Reegenerator.dll on it, as attached by the package. </summary>
        private static string Render(string fileName, string content, string className, params RgenAttachedRendererProperty[] properties)
        {
            Ide ide = Example.Open();
            string path = Path.Combine(ide.Model.Directory, "ClassLibrary", fileName);
            File.WriteAllText(path, content);
            ide.Model.Projects[0].AddFile(path, null);
            var renderer = new RgenAttachedRenderer
            {
                ClassName = className,
                ItemElementName = ItemChoiceType.AssemblyPath,
                Item = @"$(ReegeneratorDir)\Jalrovel.Reegenerator.dll",
                Properties = new List<RgenAttachedRendererProperty>(properties),
            };
            // Runs the renderer on the wrapped item directly and gives back its results.
            RenderResults results = Example.Wrapper(ide, "ClassLibrary/" + fileName).RunDirective(renderer);
            return results.Encoding.GetString(results.GeneratedCode);
        }

        [Theory]
        [InlineData("true", "false", "public partial class Order", "List<string>")]
        [InlineData("false", "true", "internal partial class Order", "string[]")]
        public void XsdGivesSerializableClassesThatCompile(string arraysAsLists, string internalClasses, string classDeclaration, string lineType)
        {
            // Both properties are passed as strings, in the form attach info stores them.
            string code = Render("Orders.xsd", Schema, typeof(Jalrovel.Reegenerator.Generators.Xsd.CodeRenderer).FullName,
                new RgenAttachedRendererProperty { Name = "GenerateArraysAsLists", Value = arraysAsLists },
                new RgenAttachedRendererProperty { Name = "GenerateInternalClasses", Value = internalClasses });

            // The namespace comes from the ClassLibrary project.
            Assert.Contains("namespace ClassLibrary", code);
            Assert.Contains(classDeclaration, code);
            Assert.Contains(lineType + " Line", code);
            Assert.Contains("public static Order CreateOrder()", code);
            Assert.DoesNotContain("DebuggerStepThrough", code);
            // Compiled in memory against System and System.Xml only, so the generated code must
            // need no other reference.
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(new[] { "System.dll", "System.Xml.dll" }) { GenerateInMemory = true }, code);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors));
        }

        /// <summary>
        /// The expected texts are whole outputs: for example red becomes #f00 and the JavaScript
        /// parameters are renamed to n and t.
        /// </summary>
        [Theory]
        [InlineData("site.css", "body  {\n  color : red ;\n}\n", "Jalrovel.Reegenerator.Generators.Web.MinifyCss", "body{color:#f00}")]
        [InlineData("site.js", "function add(first, second) {\n  return first + second;\n}\n", "Jalrovel.Reegenerator.Generators.Web.MinifyJavaScript", "function add(n,t){return n+t}")]
        public void MinifiersMinifyTheItem(string fileName, string content, string className, string expected)
        {
            Assert.Equal(expected, Render(fileName, content, className));
        }

        [Fact]
        public void AMinifierReportsTheErrorsOfTheItem()
        {
            var error = Assert.ThrowsAny<System.Exception>(() => Render("bad.js", "function (", "Jalrovel.Reegenerator.Generators.Web.MinifyJavaScript"));
            Assert.Contains("bad.js(1,", error.Message);
        }
    }
}
