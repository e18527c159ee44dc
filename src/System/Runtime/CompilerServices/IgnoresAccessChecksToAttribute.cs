/*
 * Declares the attribute that lets this assembly reach non-public members of the two named
 * assemblies; its constructor only needs to exist.
 */
[assembly: System.Runtime.CompilerServices.IgnoresAccessChecksTo("FreddyEnemy")]
[assembly: System.Runtime.CompilerServices.IgnoresAccessChecksTo("Assembly-CSharp")]

namespace System.Runtime.CompilerServices
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : global::System.Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
