using MahApps.Metro.Controls;

namespace MigrationTool.Views
{
	/// <summary>
	/// Interaction logic for ShellView.xaml
	/// </summary>
	internal partial class ShellView : MetroWindow
	{
		public ShellView()
		{
			// Loads the XAML markup; must run before any named element is used.
			InitializeComponent();
		}
	}
}
