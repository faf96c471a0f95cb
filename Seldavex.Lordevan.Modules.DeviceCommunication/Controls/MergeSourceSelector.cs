/*
 * Lets the user pick which of two string values, a new one or an existing one, is kept, and
 * records the choice in the MergeSource property. When the template is applied, the control looks
 * up two template buttons by part name and hooks their Click events. Clicking one sets MergeSource
 * to New, and clicking the other sets it to Existing. Until a click or an outside set happens,
 * MergeSource stays at None. NewValue, ExistingValue, ColumnWidth and ShowOnlyNew are only stored
 * here for the template to bind to, and no code in this class reads them.
 */
namespace Seldavex.Lordevan.Modules.DeviceCommunication.Controls
{
    using Seldavex.Lordevan.Services.Patients.Import;
    using System.Windows;
    using System.Windows.Controls;

    public class MergeSourceSelector : Control
    {
        /// <summary>
        /// These are the template buttons found in OnApplyTemplate. Either one stays null when the
        /// template has no part of that name.
        /// </summary>
        private Button newButton;
        private Button existingButton;

        public static readonly DependencyProperty NewValueProperty =
            DependencyProperty.Register("NewValue", typeof(string), typeof(MergeSourceSelector), new PropertyMetadata(null));

        public static readonly DependencyProperty ExistingValueProperty =
            DependencyProperty.Register("ExistingValue", typeof(string), typeof(MergeSourceSelector), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to None, so no source counts as chosen until a button is clicked or a binding
        /// sets a value.
        /// </summary>
        public static readonly DependencyProperty MergeSourceProperty =
            DependencyProperty.Register("MergeSource", typeof(MergeSource), typeof(MergeSourceSelector), new PropertyMetadata(MergeSource.None));

        public static readonly DependencyProperty ColumnWidthProperty =
            DependencyProperty.Register("ColumnWidth", typeof(double), typeof(MergeSourceSelector), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ShowOnlyNewProperty =
            DependencyProperty.Register("ShowOnlyNew", typeof(bool), typeof(MergeSourceSelector), new PropertyMetadata(false));

        public double ColumnWidth
        {
            get
            {
                return (double)GetValue(ColumnWidthProperty);
            }
            set
            {
                SetValue(ColumnWidthProperty, value);
            }
        }

        public MergeSource MergeSource
        {
            get
            {
                return (MergeSource)GetValue(MergeSourceProperty);
            }
            set
            {
                SetValue(MergeSourceProperty, value);
            }
        }

        public string ExistingValue
        {
            get
            {
                return (string)GetValue(ExistingValueProperty);
            }
            set
            {
                SetValue(ExistingValueProperty, value);
            }
        }

        public string NewValue
        {
            get
            {
                return (string)GetValue(NewValueProperty);
            }
            set
            {
                SetValue(NewValueProperty, value);
            }
        }

        public bool ShowOnlyNew
        {
            get
            {
                return (bool)GetValue(ShowOnlyNewProperty);
            }
            set
            {
                SetValue(ShowOnlyNewProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            this.newButton = this.GetTemplateChild("PART_NewButton") as Button;
            this.existingButton = this.GetTemplateChild("PART_ExistingButton") as Button;

            // A template without one of the parts is tolerated. That button simply gets no
            // handler, and its choice can then only be set through the MergeSource property.
            if (this.newButton != null)
            {
                this.newButton.Click += this.NewButtonOnClick;
            }

            if (this.existingButton != null)
            {
                this.existingButton.Click += this.ExistingButtonOnClick;
            }
        }

        /// <summary>
        /// Clicks only replace the value, and nothing in this class resets MergeSource back to
        /// None.
        /// </summary>
        private void ExistingButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            this.MergeSource = MergeSource.Existing;
        }

        private void NewButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            this.MergeSource = MergeSource.New;
        }
    }
}
