using System.Reflection;

[assembly: AssemblyVersion("2.3.404.0")]
