using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

[assembly: AssemblyTitle("MideDor")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Sample Vendor LLC")]
[assembly: AssemblyProduct("MideDor")]
[assembly: AssemblyCopyright("Copyright © Sample Vendor LLC 2012-2015")]
[assembly: AssemblyTrademark("Gardalor")]
[assembly: AssemblyCulture("")]
[assembly: CLSCompliant(true)]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("3.0.100.0")]
