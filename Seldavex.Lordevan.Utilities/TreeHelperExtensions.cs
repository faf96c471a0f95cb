using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Seldavex.Lordevan.Utilities {
    public static class TreeHelperExtensions {
        /// <summary>
        /// Tries to find the ancestor element of the given type, starting from the child 
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject {
            if (child == null)
                return null;

            for (var parent = VisualTreeHelper.GetParent(child); parent != null; parent = VisualTreeHelper.GetParent(parent)) {
                var result = parent as T;

                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Analyzes both visual and logical tree in order to find all elements of a given 
        /// type that are descendants of the <see cref="parent"/> item.
        /// </summary>
        /// <param name="parent">The root element that marks the source of the search. If the 
        /// source is already of the requested type, it will not be included in the result. </param>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject {
            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++) {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T instance) {
                    yield return instance;
                }
                else {
                    foreach (var descendant in FindVisualChildren<T>(child)) {
                        yield return descendant;
                    }
                }
            }
        }

        public static IEnumerable<T> FindLogicalChildren<T>(this DependencyObject parent) where T : DependencyObject {
            foreach (var item in LogicalTreeHelper.GetChildren(parent)) {
                if (item is T instance) {
                    yield return instance;
                    continue;
                }

                if (!(item is DependencyObject dependencyObjectChild))
                    continue;

                foreach (var descendant in FindLogicalChildren<T>(dependencyObjectChild)) {
                    yield return descendant;
                }
            }
        }

        public static UIElement GetElementByUid(this DependencyObject rootElement, string uid) {
            foreach (var element in LogicalTreeHelper.GetChildren(rootElement).OfType<UIElement>()) {
                if (element.Uid == uid) {
                    return element;
                }
                var res = element.GetElementByUid(uid);
                if (res != null) {
                    return res;
                }
            }
            return null;
        }

        public static bool AreVisualChildrenValid(this DependencyObject parent) {
            return !Validation.GetHasError(parent) && parent.FindVisualChildren<DependencyObject>().All(AreVisualChildrenValid);
        }

        public static bool AreVisualChildrenValid(this DependencyObject parent, out UIElement firstInvalidChild) {
            firstInvalidChild = null;

            if (Validation.GetHasError(parent)) {
                firstInvalidChild = (UIElement)parent;
                return false;
            }

            foreach (var child in parent.FindVisualChildren<DependencyObject>()) {
                if (!child.AreVisualChildrenValid(out firstInvalidChild)) {
                    return false;
                }
            }
            return true;
        }

        public static IEnumerable<DependencyObject> GetVisualParents(this DependencyObject element) {
            do {
                yield return element;
                element = VisualTreeHelper.GetParent(element);
            } while (element != null);
        }

        public static bool HasVisualParent(this DependencyObject element, DependencyObject parent) {
            return element.GetVisualParents().Any(parent.Equals);
        }

        public static DependencyObject GetVisualRoot(this DependencyObject element) {
            var parent = VisualTreeHelper.GetParent(element);
            if (parent != null) {
                return parent.GetVisualRoot();
            }
            else {
                return element;
            }
        }

        /// <summary>
        /// For each item in an ItemsControl, there is an item container containing it. For example
        /// for each ListBoxItem in a ListBox. This function finds the item container associated with
        /// any child of an item. For example, the item container for a Button child of a ListBoxItem 
        /// </summary>
        /// <param name="itemsControl">the ItemsControl in which to look for the item container.</param>
        /// <param name="child">A child element of the item container.</param>
        /// <returns></returns>
        public static UIElement GetItemContainerFromChildElement(this ItemsControl itemsControl, UIElement child) {
            if (itemsControl.Items.Count > 0) {
                // The child's own container is generated, unlike the first one in a scrolled virtualizing list.
                var container = itemsControl.ContainerFromElement(child);
                var panel = container != null ? VisualTreeHelper.GetParent(container) as Panel : null;
                if (panel != null) {
                    do {
                        var parent = VisualTreeHelper.GetParent(child) as UIElement;
                        if (parent == panel) {
                            return child;
                        }
                        child = parent;
                    } while (child != null);
                }
            }
            return null;
        }
    }
}
