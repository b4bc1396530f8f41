namespace Jalrovel.Reegenerator.VsPackage
{
	using System.Runtime.InteropServices;

	/// <summary> Custom tool that generates a renderer class from a template. </summary>
	[Guid("92D0273E-C991-4e5a-8700-17E384877B9C")]
	public class RgenTemplate
		: Generators.Template.CustomTool
	{
		/// <summary>
		/// All behaviour comes from the template custom tool base class.
		/// </summary>
		public RgenTemplate()
		{
		}
	}
}
