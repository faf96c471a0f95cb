namespace Seldavex.Lordevan.Modules.Patients.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for CreateUnassignedTestsPatientView.xaml.
    /// </summary>
    internal partial class CreateUnassignedTestsPatientView
    {
        /// <summary>
        /// If set to true, the view should try to set focus to first control on
        /// GotFocus; otherwise focus was already switched and we don't have to do
        /// it as soon as the view has focus.
        /// </summary>
        private bool tryFocus;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateUnassignedTestsPatientView" /> class.
        /// </summary>
        public CreateUnassignedTestsPatientView()
        {
            this.InitializeComponent();
            this.GotFocus += this.OnGotFocus;
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// Sets tryFocus to true.
        /// </summary>
        /// <param name="sender">
        /// Sender.
        /// </param>
        /// <param name="routedEventArgs">
        /// Args.
        /// </param>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Re-armed on every Loaded, so the next GotFocus after the view enters the tree moves
            // focus to IdTextBox.
            this.tryFocus = true;
        }

        /// <summary>
        /// If tryFocus is true, focuses the first control in the visual tree.
        /// </summary>
        /// <param name="sender">
        /// Sender.
        /// </param>
        /// <param name="routedEventArgs">
        /// Args.
        /// </param>
        private void OnGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            if (!this.tryFocus)
            {
                return;
            }

            // Reset first, because focusing IdTextBox raises a GotFocus that bubbles back to this
            // handler.
            this.tryFocus = false;
            Keyboard.Focus(this.IdTextBox);
        }

        /// <summary>
        /// Trigger focus on controll.
        /// </summary>
        /// <param name="sender">
        /// Sender.
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        private void SaveButtonOnClicked(object sender, RoutedEventArgs e)
        {
            // Save always returns focus to IdTextBox, with no check of field validity here.
            Keyboard.Focus(this.IdTextBox);
        }
    }
}
