/*
 * A WPF Application subclass whose constructor loads its XAML markup through the generated
 * InitializeComponent call.
 */
using System.Windows;

namespace Seldavex.Lordevan.Modules.DeviceCommunication
{
    /// <summary>
    /// Interaction logic for DesignModeResources.xaml
    /// </summary>
    internal partial class DesignModeResources : Application
    {
        public DesignModeResources()
        {
            InitializeComponent();
        }
    }
}
