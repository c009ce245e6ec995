using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Console.Core;

/// <summary>
/// Makes the test domain look like the program's: Const takes the program's name and storage from
/// the entry executable, so a DCConsole.exe with an empty Main is made the entry assembly; then
/// the main form is built as DC.Run builds it.
/// </summary>
static class TestProgram
{
    public static void Start()
    {
        if (Assembly.GetEntryAssembly() == null)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("DCConsole"), AssemblyBuilderAccess.Save, dir);
            ab.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyProductAttribute).GetConstructor(new[] { typeof(string) }), new object[] { "DC Console" }));
            var tb = ab.DefineDynamicModule("DCConsole", "DCConsole.exe").DefineType("Program", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var main = tb.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            main.GetILGenerator().Emit(OpCodes.Ret);
            tb.CreateType();
            ab.SetEntryPoint(main);
            ab.Save("DCConsole.exe");
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(dir, "DCConsole.exe"));
        }
        if (DC.Instance == null)
        {
            DC.Cfg = new Console.Core.DCConsole.DCConsoleCfg();
            DC.Instance = new BaseForm();
            IntPtr handle = DC.Instance.Handle;
        }
    }
}
