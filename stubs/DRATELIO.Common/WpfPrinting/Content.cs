// Stand-in for DRATELIO.Common.WpfPrinting (Content, Renderable): one printed report, its blocks framed by
// a header and a footer, each drawn from a DataTemplate.
using System.Windows;
using System.Windows.Documents;

namespace DRATELIO.Common.WpfPrinting
{
    public class Content
    {
        public Renderable Header { get; set; }

        public FlowDocument Blocks { get; set; }

        public Renderable Footer { get; set; }
    }

    /// <summary>
    /// An object and the template that draws it.
    /// </summary>
    public class Renderable
    {
        public object Content { get; set; }

        public DataTemplate Template { get; set; }
    }
}
