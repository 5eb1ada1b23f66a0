/*
 * Defines an attribute whose constructor takes one string and keeps nothing from it.
 */
namespace A
{

    /// <summary>
    /// Without AttributeUsage, it can be applied to any target, once per target.
    /// </summary>
    class AssemblyInfoAttribute : System.Attribute
    {
        [System.Diagnostics.DebuggerNonUserCode]
        public AssemblyInfoAttribute(string str)
        { }
    }
}
