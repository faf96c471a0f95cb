/*
 * Application-derived class whose constructor only loads its XAML-declared resources.
 */
using System.Windows;

namespace Seldavex.Lordevan.Modules.Devices
{
    internal partial class DesignModeResources : Application
    {
        public DesignModeResources()
        {
            InitializeComponent();
        }
    }
}
