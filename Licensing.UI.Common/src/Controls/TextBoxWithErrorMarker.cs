/*
 * A TextBox with a bindable HasError flag and its own default style key, so a style for this type
 * can show the flag. After its template is applied, it screens pasted text so that only text
 * int.TryParse accepts gets pasted.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Licensing.UI.Common.Controls
{
    public class TextBoxWithErrorMarker : TextBox
    {
        public static readonly DependencyProperty HasErrorProperty;

        static TextBoxWithErrorMarker()
        {
            HasErrorProperty = DependencyProperty.Register("HasError", typeof(bool), typeof(TextBoxWithErrorMarker), new UIPropertyMetadata(false));
            // Without this override WPF would use the plain TextBox style, and a theme style keyed
            // on this type would never be picked up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxWithErrorMarker), new FrameworkPropertyMetadata(typeof(TextBoxWithErrorMarker)));
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            System.Windows.DataObject.AddPastingHandler(this, OnPasteEvent);
        }

        private void OnPasteEvent(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;

            if (text == null)
            {
                // Clipboard content with no UnicodeText form cancels the paste outright.
                e.CancelCommand();
                return;
            }

            int i;
            if (!int.TryParse(text, out i))
            {
                // Text that fails int.TryParse, such as "80a" or "99999999999" (too large for
                // int), is swapped for an empty string, so the paste goes ahead but inserts
                // nothing.
                e.DataObject = new DataObject(DataFormats.UnicodeText, String.Empty);
            }
        }
    }
}
