using System;
using System.Diagnostics.CodeAnalysis;

namespace SELBEVAN.Workflow.TaskWorker.RefitInternalGenerated
{
    /// <summary>
    /// Attribute with the same name and fields as the one linkers and trimmers look for, so marked
    /// members are kept when unused code is removed.
    /// </summary>
    [AttributeUsage (AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = true)]
    [ExcludeFromCodeCoverage]
    internal sealed class PreserveAttribute : System.Attribute
    {
        // Summary:
        //     Determines if all members of model declaration are to be preserved as opposed
        //     to only those members that are referenced
        public bool AllMembers;

        // Summary:
        //     Determines if the use of the construct is conditional and use may not actually
        //     occur
        public bool Conditional;
    }
}
