using System;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// Marks a view as the data template of a view model type; <see cref="AutoDataTemplateResourceDictionary"/>
    /// turns each marked view into a template for that type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class DataTemplatedAttribute : Attribute
    {
        public DataTemplatedAttribute(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        /// <summary>
        /// The view model type the view shows.
        /// </summary>
        public Type ViewModelType { get; private set; }
    }
}
