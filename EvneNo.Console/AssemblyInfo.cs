using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Resources;

[assembly: AssemblyTitle("Common Library for Console")]
[assembly: AssemblyVersion("9.1.3.12050")]
