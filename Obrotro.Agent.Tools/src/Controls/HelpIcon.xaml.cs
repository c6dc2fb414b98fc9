using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Obrotro.Agent.Tools.Controls
{
    /// <summary>
    ///     Interaction logic for HelpIcon.xaml
    /// </summary>
    public partial class HelpIcon
    {
        /// <summary>
        ///     True if the tooltip was opened due to a control below the mouse, false if it was opened due to the <see cref="ShowToolTip" />
        ///     method and the <see cref="s_toolTipKey" /> key.
        /// </summary>
        private bool _isOpenedByToolTipService;

        /// <summary>
        ///     Contains the last <see cref="ToolTip" /> that was opened.
        /// </summary>
        private static ToolTip s_curTooltip;

        /// <summary>
        /// Both keys are constants so the switch in ControlOnPreviewKeyUp can use them as case
        /// labels. F12 shows the tooltip and F1 opens the help file.
        /// </summary>
        private const Key s_toolTipKey = Key.F12;
        private const Key s_helpKey = Key.F1;

        /// <summary>
        /// Attached to the control that should react to the keys. The value is the x:Name of a
        /// HelpIcon in that control's name scope.
        /// </summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(string), typeof(HelpIcon),
                new FrameworkPropertyMetadata(string.Empty, OnTargetChanged));

        /// <summary>
        /// It can be set on the icon or on any visual ancestor, because FindFilename uses the
        /// nearest non-empty value.
        /// </summary>
        public static readonly DependencyProperty FilenameProperty =
            DependencyProperty.RegisterAttached("Filename", typeof(string), typeof(HelpIcon));

        public static readonly DependencyProperty KeywordProperty =
            DependencyProperty.Register("Keyword", typeof(string), typeof(HelpIcon));

        public HelpIcon()
        {
            InitializeComponent();
            // With a zero delay the tooltip opens at once on hover. With int.MaxValue it stays
            // open while the mouse remains over the icon.
            ToolTipService.SetInitialShowDelay(this, 0);
            ToolTipService.SetShowDuration(this, int.MaxValue);
        }

        public string Keyword
        {
            get { return (string) GetValue(KeywordProperty); }
            set { SetValue(KeywordProperty, value); }
        }

        private void ShowToolTip()
        {
            // A hover-opened tooltip is already owned by ToolTipService, so opening another would
            // show two.
            if (_isOpenedByToolTipService)
                // already being managed by the ToolTipService
                return;

            // ToolTip may hold plain content such as a string. That content is wrapped in a new
            // ToolTip so it can be placed and opened.
            var toolTip = ToolTip as ToolTip;
            if (toolTip == null)
            {
                // create the tooltip
                toolTip = new ToolTip();
                toolTip.Content = ToolTip;
            }
            // keep track of it so we can close it later
            s_curTooltip = toolTip;
            // position it next to the icon (rather than default below)
            SetPlacement(s_curTooltip, this);
            // and open it!
            s_curTooltip.IsOpen = true;
        }

        private void ShowHelp()
        {
            var helpFile = FindFilename(this);

            // With no Filename anywhere up the tree, F1 does nothing, although the key is still
            // marked handled.
            if (string.IsNullOrEmpty(helpFile))
            {
                return;
            }

            // Keyword goes to the help viewer's keyword index. Without it, the file opens at its
            // default page.
            if (!string.IsNullOrEmpty(Keyword))
            {
                System.Windows.Forms.Help.ShowHelp(null, helpFile, System.Windows.Forms.HelpNavigator.KeywordIndex, Keyword);
            }
            else
            {
                System.Windows.Forms.Help.ShowHelp(null, helpFile);
            }
        }

        /// <summary>
        ///     Gets the <see cref="HelpIcon" /> that has its <see cref="TargetProperty" /> set such that it controls
        ///     <paramref name="control" />.
        /// </summary>
        private static HelpIcon GetHelpIcon(FrameworkElement control)
        {
            var name = GetTarget(control);
            // FindName returns null when no element in scope has that name. The cast throws if the
            // name belongs to something other than a HelpIcon.
            return (HelpIcon) control.FindName(name);
        }

        /// <summary>
        ///     Walks the parent hierarchy.
        /// </summary>
        private static string FindFilename(DependencyObject o)
        {
            if (o != null)
            {
                var filename = GetFilename(o);
                // The recursion stops at the tree root, where GetParent returns null.
                return string.IsNullOrEmpty(filename) ? FindFilename(VisualTreeHelper.GetParent(o)) : filename;
            }
            return null;
        }

        public static string GetTarget(DependencyObject obj)
        {
            return (string) obj.GetValue(TargetProperty);
        }

        public static void SetTarget(DependencyObject obj, string value)
        {
            obj.SetValue(TargetProperty, value);
        }

        public static string GetFilename(DependencyObject obj)
        {
            return (string) obj.GetValue(FilenameProperty);
        }

        public static void SetFilename(DependencyObject obj, string value)
        {
            obj.SetValue(FilenameProperty, value);
        }

        /// <summary>
        ///     Positions the specified tooltip relative to the <paramref name="helpIcon" />.
        /// </summary>
        private static void SetPlacement(DependencyObject tooltip, UIElement helpIcon)
        {
            // Relative placement with offset 30 puts the tooltip's top-left 30 units right of the
            // icon's top-left.
            ToolTipService.SetPlacement(tooltip, PlacementMode.Relative);
            ToolTipService.SetPlacementTarget(tooltip, helpIcon);
            ToolTipService.SetHorizontalOffset(tooltip, 30);
        }

        private static void OnTargetChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var control = o as FrameworkElement;
            if (control == null)
            {
                // FindName is needed to resolve the icon, so Target only works on a
                // FrameworkElement.
                throw new InvalidOperationException("Invalid object type, must derive from FrameworkElement");
            }

            control.PreviewKeyUp += ControlOnPreviewKeyUp;
        }

        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            // s_curTooltip is static, so at most one HelpIcon tooltip is open across all icons.
            if (s_curTooltip != null)
            {
                // close the tooltip for the previous HelpIcon
                s_curTooltip.IsOpen = false;
            }

            // position the tooltip next to this HelpIcon
            SetPlacement(this, this);
            // Set before base so that F12 skips ShowToolTip while this hover tooltip is open.
            _isOpenedByToolTipService = true;

            base.OnToolTipOpening(e);
        }

        protected override void OnToolTipClosing(ToolTipEventArgs e)
        {
            base.OnToolTipClosing(e);
            _isOpenedByToolTipService = false;
        }

        /// <summary>
        ///     On <see cref="s_toolTipKey" />, opens the <see cref="ToolTip" /> on the <see cref="HelpIcon" /> that has its
        ///     <see cref="TargetProperty" /> set to the control.
        ///     On <see cref="s_helpKey" />, shows the help page as specified by the <see cref="Keyword" /> <see cref="DependencyProperty" />
        ///     and the <see cref="FilenameProperty"/>
        /// </summary>
        private static void ControlOnPreviewKeyUp(object sender, KeyEventArgs args)
        {
            switch (args.Key)
            {
                // F12 is always consumed, even when no icon is found.
                case s_toolTipKey:
                {
                    var helpIcon = GetHelpIcon((FrameworkElement)sender);
                    if (helpIcon != null)
                    {
                        helpIcon.ShowToolTip();
                    }
                    args.Handled = true;
                }
                break;

            case Key.Escape:
            {
                if (s_curTooltip != null)
                {
                    s_curTooltip.IsOpen = false;
                    // Clearing the field lets later Escape presses pass through to other handlers.
                    s_curTooltip = null;
                    args.Handled = true;
                }
            }
            break;

            case s_helpKey:
            {
                var helpIcon = GetHelpIcon((FrameworkElement)sender);
                if (helpIcon != null)
                {
                    helpIcon.ShowHelp();
                    args.Handled = true;
                }
            }
            break;
            }
        }
    }
}
