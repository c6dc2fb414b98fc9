using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// The compiler finds this type by its full name. d is the ref safety rules version.
        /// </summary>
        public RefSafetyRulesAttribute(int d)
        {
            Version = d;
        }
    }
}
