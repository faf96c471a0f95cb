using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
	/// <summary>
	/// Interaction logic for ScreenersView.xaml
	/// </summary>
	internal partial class ScreenersView : UserControl
	{
		public ScreenersView()
		{
			// Builds the named column layout declared in the XAML; the view has no other logic.
			InitializeComponent();
		}
	}
}
