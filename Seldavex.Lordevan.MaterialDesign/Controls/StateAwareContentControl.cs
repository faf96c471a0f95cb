using System.Windows.Controls;

namespace Seldavex.Lordevan.MaterialDesign.Controls
{
    /// <summary>
    /// The content host of a segment's views; region navigation sets its content.
    /// </summary>
    public class StateAwareContentControl : ContentControl
    {
    }
}
