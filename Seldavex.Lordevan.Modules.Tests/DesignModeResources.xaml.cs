/*
 * Application subclass whose constructor only loads its XAML-defined component.
 */
using System.Windows;

namespace Seldavex.Lordevan.Modules.Tests
{
    partial class DesignModeResources : Application
    {
        public DesignModeResources()
        {
            InitializeComponent();
        }
    }
}
