/*
 * Lets the user reorder ListView rows by dragging. A left press records the pointer position and
 * the row item under it. A move beyond the system drag distance starts a Move drag that carries
 * that item, keyed by this type. A drop on another row removes the item from the bound IList and
 * inserts it at the target row's index. The two fields share the press state between the handlers.
 * ItemAt walks up from any element to its row, using the logical tree for elements that are not
 * visuals.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Seldavex.Lordevan.DragDrop
{
    /// <summary>
    /// A list view whose rows the user drags onto another row to move them there, in the bound
    /// collection itself (the source collection when bound to a collection view).
    /// </summary>
    public class AutonomousReorderListView : ListView
    {
        private Point dragStart;
        /// <summary>
        /// Null when the press was outside any row. It is cleared when a drag starts, so one press
        /// starts at most one drag.
        /// </summary>
        private object draggedItem;

        public AutonomousReorderListView()
        {
            AllowDrop = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            dragStart = e.GetPosition(this);
            draggedItem = ItemAt(e.OriginalSource);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (draggedItem == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var offset = e.GetPosition(this) - dragStart;
            if (System.Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var item = draggedItem;
            draggedItem = null;
            System.Windows.DragDrop.DoDragDrop(this, new DataObject(typeof(AutonomousReorderListView), item), DragDropEffects.Move);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var item = e.Data.GetData(typeof(AutonomousReorderListView));
            // When there is no ItemsSource, or it is not an IList, list is null and the drop is
            // ignored.
            var list = ((ItemsSource as ICollectionView)?.SourceCollection ?? ItemsSource) as IList;
            var newIndex = list?.IndexOf(ItemAt(e.OriginalSource)) ?? -1;
            if (item == null || newIndex < 0 || list[newIndex] == item)
            {
                return;
            }

            // Dragging B onto D in A,B,C,D gives newIndex 3. Remove leaves A,C,D, and Insert at 3
            // gives A,C,D,B, so an item moved downward lands after its target.
            list.Remove(item);
            list.Insert(newIndex, item);
            SelectedItem = item;
        }

        /// <summary>
        /// The item of the row that holds the element, or null outside the rows.
        /// </summary>
        private object ItemAt(object element)
        {
            var container = element as DependencyObject;
            while (container != null && !(container is ListViewItem))
            {
                container = container is Visual ? VisualTreeHelper.GetParent(container) : LogicalTreeHelper.GetParent(container);
            }

            return container == null ? null : ItemContainerGenerator.ItemFromContainer(container);
        }
    }
}
