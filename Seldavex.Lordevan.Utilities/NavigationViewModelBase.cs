/*
 * Base for Prism navigation view models that reports a screen view, named by the subclass, on each
 * arrival, and lets Prism reuse an existing instance by always answering true to
 * IsNavigationTarget.
 */
using DRATELIO.Common.Tracking.Wpf;
using Prism.Mvvm;
using Prism.Regions;

namespace Seldavex.Lordevan.Utilities {
    public abstract class NavigationViewModelBase : BindableBase, INavigationAware {

        protected abstract string ViewName { get; }

        public virtual void OnNavigatedTo(NavigationContext navigationContext) => Tracker.Instance.TrackScreenView(ViewName);

        public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public virtual void OnNavigatedFrom(NavigationContext navigationContext) { }
    }
}
