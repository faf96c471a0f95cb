using System.Windows.Controls;

namespace Seldavex.Lordevan.MaterialDesign.Controls
{
    /// <summary>
    /// The bar below a list that holds the list's command buttons as its content.
    /// </summary>
    public class AppBar : ContentControl
    {
    }
}
