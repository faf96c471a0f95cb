/*
 * Code-behind for the education level view, whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for EducationLevelView.xaml
    /// </summary>
    internal partial class EducationLevelView : UserControl
    {
        public EducationLevelView()
        {
            InitializeComponent();
        }
    }
}
