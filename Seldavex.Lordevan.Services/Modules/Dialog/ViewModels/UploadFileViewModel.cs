using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Seldavex.Lordevan.Services.Upload;

namespace Seldavex.Lordevan.Modules.Dialog.ViewModels
{
    /// <summary>
    /// Uploads the file named by the "File" parameter to the selected upload target as soon as
    /// the dialog opens, then shows the outcome; it closes once the upload is over.
    /// </summary>
    public class UploadFileViewModel : BindableBase, IDialogAware, INavigationAware
    {
        private readonly UploadServiceProvider uploadServiceProvider;

        public UploadFileViewModel(UploadServiceProvider uploadServiceProvider)
        {
            this.uploadServiceProvider = uploadServiceProvider;
            CloseCommand = new DelegateCommand(() => RequestClose(), () => !IsUploading);
        }

        public string File { get; private set; }

        public bool IsUploading { get; private set; }

        /// <summary>
        /// Null until the upload is over.
        /// </summary>
        public bool? IsSuccessful { get; private set; }

        public string ErrorMessage { get; private set; }

        public DelegateCommand CloseCommand { get; }

        public NavigationParameters Result => null;

        public Action RequestClose { get; set; }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            File = navigationContext.Parameters["File"] as string;
            IsUploading = true;
            IsSuccessful = null;
            ErrorMessage = null;
            OnPropertyChanged(string.Empty);
            CloseCommand.RaiseCanExecuteChanged();

            var result = await uploadServiceProvider.Get().UploadFileAsync(File);

            IsUploading = false;
            IsSuccessful = result.Success;
            ErrorMessage = result.Exception?.Message;
            OnPropertyChanged(string.Empty);
            CloseCommand.RaiseCanExecuteChanged();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
