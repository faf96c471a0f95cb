using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DRATELIO.Common.WpfPrinting;
using Prism.Mvvm;

namespace Seldavex.Lordevan.Services.Print
{
    /// <summary>
    /// The reports to print. Each content starts on a new page, and every page of it shows its
    /// header above and its footer below the blocks.
    /// </summary>
    public class PrintDocument : BindableBase
    {
        private string title;
        private IReadOnlyList<Content> contents = new Content[0];

        /// <summary>
        /// The name of the print job.
        /// </summary>
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public void SetContent(IEnumerable<Content> contents)
        {
            this.contents = contents.ToList();
        }

        /// <summary>
        /// Lays the contents out on pages of the given size (in device-independent pixels).
        /// </summary>
        public DocumentPaginator CreatePaginator(Size pageSize) => new Paginator(contents, pageSize);

        /// <summary>
        /// Opens the system print dialog and prints on the printer chosen there.
        /// </summary>
        /// <returns>False when the dialog was cancelled.</returns>
        public bool Print()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            dialog.PrintDocument(CreatePaginator(new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight)), Title);
            return true;
        }

        private class Paginator : DocumentPaginator
        {
            private const double Margin = 48;

            private readonly List<(Content Content, DocumentPaginator Blocks, int Index)> pages = new List<(Content, DocumentPaginator, int)>();

            public Paginator(IEnumerable<Content> contents, Size pageSize)
            {
                PageSize = pageSize;
                foreach (var content in contents)
                {
                    // The blocks fill what the header and footer leave of the page.
                    var document = content.Blocks;
                    document.PagePadding = new Thickness(0);
                    document.PageWidth = Width;
                    document.ColumnWidth = Width;
                    document.PageHeight = pageSize.Height - 2 * Margin - Render(content.Header).DesiredSize.Height - Render(content.Footer).DesiredSize.Height;
                    var blocks = ((IDocumentPaginatorSource)document).DocumentPaginator;
                    blocks.ComputePageCount();
                    pages.AddRange(Enumerable.Range(0, blocks.PageCount).Select(index => (content, blocks, index)));
                }
            }

            public override bool IsPageCountValid => true;

            public override int PageCount => pages.Count;

            public override Size PageSize { get; set; }

            public override IDocumentPaginatorSource Source => null;

            private double Width => PageSize.Width - 2 * Margin;

            public override DocumentPage GetPage(int pageNumber)
            {
                var (content, blocks, index) = pages[pageNumber];
                var header = Render(content.Header);
                var footer = Render(content.Footer);
                header.Arrange(new Rect(new Point(Margin, Margin), header.DesiredSize));
                footer.Arrange(new Rect(new Point(Margin, PageSize.Height - Margin - footer.DesiredSize.Height), footer.DesiredSize));

                // A page printed before is still the child of the page it was printed on.
                var visual = blocks.GetPage(index).Visual;
                (VisualTreeHelper.GetParent(visual) as ContainerVisual)?.Children.Remove(visual);
                var body = new ContainerVisual { Transform = new TranslateTransform(Margin, Margin + header.DesiredSize.Height) };
                body.Children.Add(visual);

                var page = new ContainerVisual();
                page.Children.Add(header);
                page.Children.Add(body);
                page.Children.Add(footer);
                return new DocumentPage(page, PageSize, new Rect(PageSize), new Rect(Margin, Margin, Width, PageSize.Height - 2 * Margin));
            }

            private FrameworkElement Render(Renderable renderable)
            {
                var presenter = new ContentPresenter { Content = renderable?.Content, ContentTemplate = renderable?.Template, Width = Width };
                presenter.Measure(new Size(Width, double.PositiveInfinity));
                return presenter;
            }
        }
    }
}
