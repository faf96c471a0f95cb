/*
 * Partial class whose constructor loads its paired XAML markup via InitializeComponent.
 */
namespace Seldavex.Lordevan.Modules.Administration
{
    internal partial class DesignModeResources
    {
        public DesignModeResources()
        {
            InitializeComponent();
        }
    }
}
