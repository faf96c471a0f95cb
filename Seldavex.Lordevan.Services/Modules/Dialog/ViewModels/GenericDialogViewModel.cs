using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Dialog.ViewModels
{
    /// <summary>
    /// A title, a text and two buttons; the first gives <see cref="GenericDialogResult.Cancelled"/>,
    /// the second <see cref="GenericDialogResult.Ok"/>. A button with empty text is not shown.
    /// </summary>
    public class GenericDialogViewModel : BindableBase, IDialogAware, INavigationAware
    {
        public GenericDialogViewModel()
        {
            FirstButtonCommand = new DelegateCommand(() => Close(GenericDialogResult.Cancelled));
            SecondButtonCommand = new DelegateCommand(() => Close(GenericDialogResult.Ok));
        }

        public string Title { get; private set; }

        public string Text { get; private set; }

        public string FirstButton { get; private set; }

        public string SecondButton { get; private set; }

        public DelegateCommand FirstButtonCommand { get; }

        public DelegateCommand SecondButtonCommand { get; }

        public NavigationParameters Result { get; private set; }

        public Action RequestClose { get; set; }

        private void Close(GenericDialogResult result)
        {
            Result = new NavigationParameters { { "Result", result } };
            RequestClose();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Title = navigationContext.Parameters["Title"] as string;
            Text = navigationContext.Parameters["Text"] as string;
            FirstButton = navigationContext.Parameters["FirstButton"] as string;
            SecondButton = navigationContext.Parameters["SecondButton"] as string;
            // The view is bound before it is navigated to, so every binding is told to read again.
            OnPropertyChanged(string.Empty);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
