// Stand-in for MahApps.Metro: MetroWindow as a plain Window, with the GlowBrush the shells set (drawn as the
// window border) and the AccentColorBrush resource they look it up from.
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty GlowBrushProperty = DependencyProperty.Register(
            nameof(GlowBrush), typeof(Brush), typeof(MetroWindow), new PropertyMetadata((d, e) => ((MetroWindow)d).BorderBrush = (Brush)e.NewValue));

        public MetroWindow()
        {
            Resources["AccentColorBrush"] = new SolidColorBrush(Color.FromRgb(0x11, 0x9E, 0xDA));
            BorderThickness = new Thickness(1);
        }

        public Brush GlowBrush
        {
            get => (Brush)GetValue(GlowBrushProperty);
            set => SetValue(GlowBrushProperty, value);
        }
    }
}
