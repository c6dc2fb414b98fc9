using System.Windows;
using System.Windows.Controls;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// A large button showing its content with additional content (e.g. a description) beneath it.
    /// </summary>
    public class LargeSlabButton2Modern : Button
    {
        /// <summary>
        /// Identifies the <see cref="AdditionalContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty =
            DependencyProperty.Register("AdditionalContent", typeof(object), typeof(LargeSlabButton2Modern),
            new UIPropertyMetadata(null));

        static LargeSlabButton2Modern()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LargeSlabButton2Modern), new FrameworkPropertyMetadata(typeof(LargeSlabButton2Modern)));
        }

        /// <summary>
        /// Gets or sets the content shown beneath the button's content; null shows nothing.
        /// </summary>
        public object AdditionalContent
        {
            get { return GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value); }
        }
    }
}
