using System;
using System.Reflection;
using System.Windows;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// Resource dictionary holding one data template per view marked with <see cref="DataTemplatedAttribute"/>,
    /// so a view model placed in a ContentControl is shown by its view.
    /// </summary>
    public class AutoDataTemplateResourceDictionary : ResourceDictionary
    {
        public AutoDataTemplateResourceDictionary(Assembly assembly)
        {
            foreach (Type viewType in assembly.GetTypes())
            {
                var attribute = (DataTemplatedAttribute)Attribute.GetCustomAttribute(viewType, typeof(DataTemplatedAttribute));
                if (attribute != null)
                {
                    var template = new DataTemplate(attribute.ViewModelType)
                                   {
                                       VisualTree = new FrameworkElementFactory(viewType)
                                   };
                    Add(template.DataTemplateKey, template);
                }
            }
        }

        /// <summary>
        /// Adds the data templates of the assembly's views to the running application's resources.
        /// </summary>
        public static void LoadAutoDataTemplates(Assembly assembly)
        {
            Application.Current.Resources.MergedDictionaries.Add(new AutoDataTemplateResourceDictionary(assembly));
        }
    }
}
