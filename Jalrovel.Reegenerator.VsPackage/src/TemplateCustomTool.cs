using Microsoft.VisualStudio.Shell;

namespace Jalrovel.Reegenerator.VsPackage
{
	using System;
	using System.Runtime.InteropServices;
	using System.ComponentModel.Design;
	using System.CodeDom.Compiler;

    /// <summary>
    /// The GUID is this tool's COM class identity, and each registration below is tied to it. The
    /// second GUID in each registration selects the project language, C# or VB, so both entries
    /// share the key RgenTemplate and project files choose this tool by that key in either
    /// language.
    /// </summary>
    [Guid("92D0273E-C991-4e5a-8700-17E384877B9C")]
    [ProvideObject(typeof(TemplateCustomTool))]
    [CodeGeneratorRegistration(typeof(TemplateCustomTool), "Generates a renderer class from a template using C#.", "{FAE04EC1-301F-11D3-BF4B-00C04F79EFBC}", GeneratorRegKeyName = "RgenTemplate")] //Do NOT EVER change unless the GUID above changes!
    [CodeGeneratorRegistration(typeof(TemplateCustomTool), "Generates a renderer class from a template using VB.", "{164B10B9-B200-11D0-8C61-00A0C91E29D5}", GeneratorRegKeyName = "RgenTemplate")]	//Do NOT EVER change unless the GUID above changes!

	[ComVisible(true)]

	public class TemplateCustomTool:Jalrovel.Reegenerator.Generators.Template.CustomTool
	{
	}	
	
}
