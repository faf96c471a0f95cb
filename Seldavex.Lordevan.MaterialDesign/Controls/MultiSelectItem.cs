using Prism.Mvvm;

namespace Seldavex.Lordevan.MaterialDesign.Controls
{
    /// <summary>
    /// One entry of a list the user ticks several entries of: the value, its display text and
    /// whether it is ticked.
    /// </summary>
    public class MultiSelectItem : BindableBase
    {
        private bool isSelected;

        public MultiSelectItem(object content, string text, bool selected)
        {
            Content = content;
            Text = text;
            isSelected = selected;
        }

        public object Content { get; }

        public string Text { get; }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }
    }
}
