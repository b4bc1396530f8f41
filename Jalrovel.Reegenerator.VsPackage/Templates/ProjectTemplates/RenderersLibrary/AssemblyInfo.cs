using System.Reflection;

[assembly: AssemblyTitle("$projectname$")]
[assembly: AssemblyVersion("1.0.0.0")]
