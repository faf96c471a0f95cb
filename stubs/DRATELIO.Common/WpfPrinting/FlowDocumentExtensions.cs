// Stand-in for DRATELIO.Common.WpfPrinting's FlowDocument extensions: build a printable document block by
// block from DataTemplates.
using System.Collections;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DRATELIO.Common.WpfPrinting
{
    public static class FlowDocumentExtensions
    {
        /// <summary>
        /// Sets the font and lays the document out in one column across the page.
        /// </summary>
        public static FlowDocument Initialize(this FlowDocument document, FontFamily fontFamily)
        {
            if (fontFamily != null)
            {
                document.FontFamily = fontFamily;
            }

            document.ColumnWidth = double.PositiveInfinity;
            return document;
        }

        /// <summary>
        /// Appends the template's content bound to <paramref name="content" />: a Block as it is, any other
        /// element inside a BlockUIContainer.
        /// </summary>
        public static FlowDocument AddBlock(this FlowDocument document, DataTemplate template, object content = null)
        {
            var element = template.LoadContent();
            if (element is FrameworkContentElement contentElement)
            {
                contentElement.DataContext = content;
            }
            else if (element is FrameworkElement frameworkElement)
            {
                frameworkElement.DataContext = content;
            }

            document.Blocks.Add(element as Block ?? new BlockUIContainer((UIElement)element));
            return document;
        }

        /// <summary>
        /// Appends one block per item, in order.
        /// </summary>
        public static FlowDocument AddBlocks(this FlowDocument document, DataTemplate template, IEnumerable contents)
        {
            foreach (var content in contents)
            {
                document.AddBlock(template, content);
            }

            return document;
        }
    }
}
