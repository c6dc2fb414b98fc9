using System;
using System.Linq.Expressions;
using Obrotro.Agent.Tools;

namespace Obrotro.Console.Common
{
    /// <summary>
    /// Reflection helpers shared by the console and its view models.
    /// </summary>
    public static class ReflectionUtilities
    {
        /// <summary>
        /// Returns the name of the member a lambda such as () =&gt; page.Enabled reads, giving "Enabled", so
        /// change notices can be named without string literals.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            return TypeInspection.NameOf(expression);
        }
    }
}
