/*
 * Application subclass whose constructor runs InitializeComponent to load its paired markup.
 */
using System.Configuration;
using System.Windows;

namespace Seldavex.Lordevan.Modules.Configuration
{
    internal partial class DesignModeResources : Application
    {
        public DesignModeResources()
        {
            this.InitializeComponent();
        }
    }
}
