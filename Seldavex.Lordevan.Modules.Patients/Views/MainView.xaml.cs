/*
 * Code-behind that builds the view and then points its three content hosts at the injected
 * LocalRegionManager's RegionManager.
 */
namespace Seldavex.Lordevan.Modules.Patients.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MainView.xaml.
    /// </summary>
    internal partial class MainView : UserControl
    {
        public MainView(
            LocalRegionManager localRegionManager)
        {
            this.InitializeComponent();

            // InitializeComponent must run first, because it creates MainContent and the other
            // hosts these calls target.
            Prism.Regions.RegionManager.SetRegionManager(this.MainContent, localRegionManager.RegionManager);
            Prism.Regions.RegionManager.SetRegionManager(this.FirstLevelContent, localRegionManager.RegionManager);
            Prism.Regions.RegionManager.SetRegionManager(this.SecondLevelContent, localRegionManager.RegionManager);
        }
    }
}
