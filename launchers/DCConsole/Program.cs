/*
 * Passes true and the arguments to Console.Core.DC.Run; DCSync passes false.
 */
using System;
using System.Reflection;

[assembly: AssemblyProduct("DC Console")]
[assembly: AssemblyVersion("3.10.0.0")]

static class Program { [STAThread] static void Main(string[] a) => Console.Core.DC.Run(true, a); }
