namespace Jalrovel.Reegenerator.VsPackage
{
	using System;
	using System.Diagnostics;
	using System.Runtime.InteropServices;

	/// <summary> Custom tool that executes one or more renderers on a project item and logs each execution. </summary>
	[Guid("881898BC-A467-40f0-9194-51D1A413105D")]
	public class RgenRenderer
		: Generators.Renderer.CustomTool
	{
		public RgenRenderer()
		{
		}

		/// <summary>
		/// Every run is logged with the "CustomTool" trigger, and a failure is logged before it is
		/// thrown again, so Visual Studio still reports it.
		/// </summary>
		protected override byte[] GenerateCode(string inputFileContent)
		{
			Guid executionId = Guid.NewGuid();
			Stopwatch watch = new Stopwatch();
			watch.Start();
			try
			{
				byte[] code = base.GenerateCode(inputFileContent);
				watch.Stop();
				// VsPackage.Current must be set before the tool runs, or this line throws.
				VsPackage.Current.LogGeneratorExecution(executionId, "CustomTool", base.ProjectItem, watch.Elapsed);
				return code;
			}
			catch (Exception ex)
			{
				watch.Stop();
				VsPackage.Current.LogGeneratorExecution(executionId, "CustomTool", base.ProjectItem, watch.Elapsed, ex);
				throw;
			}
		}
	}
}
