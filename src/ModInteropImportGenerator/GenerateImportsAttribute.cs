/*
 * An attribute, allowed at most once per class, that carries a mod interop name and whether that
 * dependency is required.
 */
using System;

namespace ModInteropImportGenerator;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
internal class GenerateImportsAttribute : Attribute
{
    public GenerateImportsAttribute(string modInteropName)
    {
        ModInteropName = modInteropName;
    }

    public string ModInteropName { get; }

    public bool RequiredDependency { get; set; }
}
