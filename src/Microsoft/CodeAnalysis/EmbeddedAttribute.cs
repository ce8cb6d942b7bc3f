/*
 * An internal, sealed attribute with no members, allowed on nearly every kind of target and marked
 * CompilerGenerated. The C# compiler treats an attribute with this exact name and namespace as
 * marking types embedded in an assembly, which hides them from referencing compilations.
 */
namespace Microsoft.CodeAnalysis
{
    [global::System.Runtime.CompilerServices.CompilerGenerated]
    [global::System.AttributeUsage(
        global::System.AttributeTargets.Assembly |
        global::System.AttributeTargets.Module |
        global::System.AttributeTargets.Class |
        global::System.AttributeTargets.Struct |
        global::System.AttributeTargets.Enum |
        global::System.AttributeTargets.Constructor |
        global::System.AttributeTargets.Method |
        global::System.AttributeTargets.Property |
        global::System.AttributeTargets.Field |
        global::System.AttributeTargets.Event |
        global::System.AttributeTargets.Interface |
        global::System.AttributeTargets.Delegate)]

    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
