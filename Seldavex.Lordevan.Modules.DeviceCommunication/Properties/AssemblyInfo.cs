using System.Runtime.CompilerServices;
using System.Windows;

// DeviceButton and DeviceDisplay take their default styles from Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: InternalsVisibleTo("Lordevan.Tests")]
