namespace Seldavex.Lordevan.Modules.Patients
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for DesignModeResources.xaml.
    /// </summary>
    internal partial class DesignModeResources : Application
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignModeResources" /> class.
        /// </summary>
        public DesignModeResources()
        {
            // Loads the resources declared in DesignModeResources.xaml into this application
            // instance.
            this.InitializeComponent();
        }
    }
}
