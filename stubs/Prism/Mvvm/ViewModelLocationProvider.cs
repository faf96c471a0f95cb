// Stand-in for Prism 6 (Prism.Core): finds a view's view model by name and builds it through the factory the bootstrapper sets.
using System;

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        private static Func<Type, object> defaultViewModelFactory = Activator.CreateInstance;

        public static void SetDefaultViewModelFactory(Func<Type, object> viewModelFactory)
        {
            defaultViewModelFactory = viewModelFactory;
        }

        /// <summary>
        /// X.Views.NameView gets X.ViewModels.NameViewModel from the view's assembly; null when there is none.
        /// </summary>
        internal static object CreateViewModel(Type viewType)
        {
            var viewModelName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            viewModelName += viewModelName.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            var viewModelType = viewType.Assembly.GetType(viewModelName);
            return viewModelType == null ? null : defaultViewModelFactory(viewModelType);
        }
    }
}
