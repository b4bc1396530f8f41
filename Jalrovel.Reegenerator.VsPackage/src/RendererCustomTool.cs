using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace Jalrovel.Reegenerator.VsPackage
{


	/// <summary>
	/// Registered once for VB and once for C# projects under the key RgenRenderer, which project
	/// items use to select this tool. The class GUID is the COM identity these registrations point
	/// at. The class only exposes the base renderer tool to COM and adds no behaviour of its own.
	/// </summary>
	[ComVisible(true), Guid("881898BC-A467-40f0-9194-51D1A413105D")]
	[CodeGeneratorRegistration(typeof(RendererCustomTool), "Executes one ore more renderers on a project item.", "{164B10B9-B200-11D0-8C61-00A0C91E29D5}", GeneratorRegKeyName = "RgenRenderer")]	//Do NOT EVER change unless the GUID above changes!
	[ProvideObject(typeof(RendererCustomTool))]
	[CodeGeneratorRegistration(typeof(RendererCustomTool), "Executes one ore more renderers on a project item.", "{FAE04EC1-301F-11D3-BF4B-00C04F79EFBC}", GeneratorRegKeyName = "RgenRenderer")]	//Do NOT EVER change unless the GUID above changes!
	public class RendererCustomTool: Jalrovel.Reegenerator.Generators.Renderer.CustomTool
	{
	}
	
}
