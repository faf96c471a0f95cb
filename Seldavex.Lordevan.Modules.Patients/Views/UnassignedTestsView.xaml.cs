/*
 * Code-behind for a user control with no logic beyond initializing its markup-defined component
 * tree.
 */
using System.Windows.Controls;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Patients.ViewModels;

namespace Seldavex.Lordevan.Modules.Patients.Views
{
    internal partial class UnassignedTestsView : UserControl
    {
        public UnassignedTestsView()
        {
            InitializeComponent();
        }
    }
}
