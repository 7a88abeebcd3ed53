// Stand-in for MahApps.Metro: tells WPF that the default styles of the controls below are in Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
