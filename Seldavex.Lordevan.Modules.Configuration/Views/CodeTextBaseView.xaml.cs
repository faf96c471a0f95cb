/*
 * User control exposing three string dependency properties for a column header, an add-button
 * tooltip and a restore-button label. Its markup and any markup that uses it can set, style or
 * bind these values.
 */
using Seldavex.Lordevan.Translations.Properties;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for CodeTextBaseView.xaml
    /// </summary>
    internal partial class CodeTextBaseView : UserControl
    {
        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, because WPF bindings and styles call
        /// SetValue directly and would bypass any extra logic in this setter.
        /// </summary>
        public string ColumnHeader
        {
            get { return (string)GetValue(ColumnHeaderProperty); }
            set { SetValue(ColumnHeaderProperty, value); }
        }
        public static readonly DependencyProperty ColumnHeaderProperty =
            DependencyProperty.Register("ColumnHeader", typeof(string), typeof(CodeTextBaseView),
            new PropertyMetadata("Column Header"));

        public string AddButtonTooltip
        {
            get { return (string)GetValue(AddButtonTooltipProperty); }
            set { SetValue(AddButtonTooltipProperty, value); }
        }
        public static readonly DependencyProperty AddButtonTooltipProperty =
            DependencyProperty.Register("AddButtonTooltip", typeof(string), typeof(CodeTextBaseView),
            new PropertyMetadata("Add Button Tooltip"));

        public string RestoreButtonLabel
        {
            get { return (string)GetValue(RestoreButtonLabelProperty); }
            set { SetValue(RestoreButtonLabelProperty, value); }
        }
        /// <summary>
        /// The default is read from Strings once, when the static field initializes, so later
        /// resource or culture changes do not alter it.
        /// </summary>
        public static readonly DependencyProperty RestoreButtonLabelProperty =
            DependencyProperty.Register("RestoreButtonLabel", typeof(string), typeof(CodeTextBaseView),
            new PropertyMetadata(Strings.Configuration_RestoreDefaultsButton));


        public CodeTextBaseView()
        {
            InitializeComponent();
        }
    }
}
