using Seldavex.Lordevan.Modules.Administration.ViewModels;

namespace Seldavex.Lordevan.Modules.Administration.Views
{
    internal partial class ConfigureUploadView
    {
        public ConfigureUploadView()
        {
            InitializeComponent();

            // A PasswordBox offers no bindable password, so it is joined to the view model here,
            // both ways: the stored password is shown on opening, and what is typed is validated
            // and saved like the other fields.
            if (!(DataContext is ConfigureUploadViewModel viewModel))
            {
                return;
            }

            viewModel.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ConfigureUploadViewModel.Password) && PasswordBox.Password != (viewModel.Password ?? string.Empty))
                {
                    PasswordBox.Password = viewModel.Password ?? string.Empty;
                }
            };
            PasswordBox.PasswordChanged += (_, __) => viewModel.Password = PasswordBox.Password;
        }
    }
}
