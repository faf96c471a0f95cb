namespace Seldavex.Lordevan.Modules.Patients.Views
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Seldavex.Lordevan.Utilities;

    using ViewModels;

    /// <summary>
    /// Interaction logic for CreatePatientView.xaml.
    /// </summary>
    internal partial class CreatePatientView
    {
        /// <summary>
        /// If set to true, the view should try to set focus to first control on
        /// GotFocus; otherwise focus was already switched and we don't have to do
        /// it as soon as the view has focus.
        /// </summary>
        private bool tryFocus;

        /// <summary>
        /// Cached first input field. It stays null until a lookup finds a grid, so the search is
        /// repeated on each call until then.
        /// </summary>
        private IInputElement firstControl;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreatePatientView" /> class.
        /// </summary>
        public CreatePatientView()
        {
            this.InitializeComponent();
            this.GotFocus += this.OnGotFocus;
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// Gets the ViewModel for the View.
        /// </summary>
        public CreatePatientViewModel ViewModel => this.DataContext as CreatePatientViewModel;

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
            // Arms the one-shot focus move. Loaded can fire again when the view re-enters the
            // tree, which re-arms it.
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

            // Cleared before focusing, because Keyboard.Focus raises a GotFocus that bubbles back
            // to this handler. The flag stops that from repeating the move.
            this.tryFocus = false;
            Keyboard.Focus(this.GetFirstControl());
        }

        /// <summary>
        /// Trigger focus on invalid controll.
        /// </summary>
        /// <param name="sender">
        /// Sender.
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        private void SaveButtonOnClicked(object sender, RoutedEventArgs e)
        {
            // If every field is valid, focus goes back to the first field. Otherwise it goes to
            // the first invalid one reported by AreVisualChildrenValid.
            if (this.InputFields.AreVisualChildrenValid(out var firstInvalid))
            {
                Keyboard.Focus(this.GetFirstControl());
                return;
            }

            Keyboard.Focus(firstInvalid);
        }

        private IInputElement GetFirstControl()
        {
            if (this.firstControl == null)
            {
                // Takes the first Grid under InputFields and its child at index 0. The first field
                // must therefore be the first child of that grid.
                var grid = this.InputFields.FindVisualChildren<Grid>().FirstOrDefault();
                this.firstControl = grid?.Children[0];
            }

            return this.firstControl;
        }
    }
}
