using System;

namespace EvneNo
{
    /// <summary>
    /// How an enum member is shown: a display name, whether it is offered in lists, and an
    /// optional description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumDisplayAttribute : Attribute
    {
        public EnumDisplayAttribute(bool visible)
        {
            Visible = visible;
        }

        public EnumDisplayAttribute(string name, bool visible = true)
        {
            Name = name;
            Visible = visible;
        }

        public EnumDisplayAttribute(string name, string description) : this(name)
        {
            Description = description;
        }

        public string Name { get; }

        public bool Visible { get; }

        public string Description { get; }
    }

    /// <summary>Marks a type for the TypeScript definitions of the web console.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Property)]
    public sealed class GenerateTypeScriptAttribute : Attribute
    {
        /// <summary>On a member: whether it goes into the definitions.</summary>
        public GenerateTypeScriptAttribute(bool generate)
        {
            Generate = generate;
        }

        public bool Generate { get; } = true;

        public GenerateTypeScriptAttribute(string fileName, string path = null, string moduleName = null, bool generateClass = true)
        {
            FileName = fileName;
            Path = path;
            ModuleName = moduleName;
            GenerateClass = generateClass;
        }

        public string FileName { get; }

        public string Path { get; }

        public string ModuleName { get; }

        public bool GenerateClass { get; }
    }

    /// <summary>Overrides whether an enum is treated as flags, whatever its [Flags] says.</summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class FlagsOverrideAttribute : Attribute
    {
        public FlagsOverrideAttribute(bool isFlags)
        {
            Flags = isFlags;
        }

        public bool Flags { get; }

        public static bool IsFlags(Type enumType)
        {
            var attribute = (FlagsOverrideAttribute)GetCustomAttribute(enumType, typeof(FlagsOverrideAttribute));
            return attribute != null ? attribute.Flags : enumType.IsDefined(typeof(FlagsAttribute), false);
        }
    }

    /// <summary>Marks a member whose value is written to the debug log.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DebugLogAttribute : Attribute
    {
    }

    public static class ClassUtility
    {
        /// <summary>Throws when two constants of the type share a value.</summary>
        public static void ValidateUniqueKeys(Type type)
        {
            var seen = new System.Collections.Generic.Dictionary<object, string>();
            foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                if (!field.IsLiteral)
                    continue;
                var value = field.GetRawConstantValue();
                if (seen.ContainsKey(value))
                    throw new InvalidOperationException(string.Format("{0}.{1} repeats the value of {0}.{2}.", type.Name, field.Name, seen[value]));
                seen.Add(value, field.Name);
            }
        }
    }
}
