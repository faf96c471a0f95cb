// Stand-in for MaterialDesignThemes.Wpf: ColorZone as a plain content control, without the coloured surface.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class ColorZone : ContentControl
    {
    }
}
