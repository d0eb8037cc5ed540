using System.Windows;

// Default styles of the assembly's own controls (ContentDialog, the sidebar items) live in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
