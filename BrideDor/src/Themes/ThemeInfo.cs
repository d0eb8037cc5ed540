using System.Windows;

// Default styles of the assembly's own controls (ContentDialog, the sidebar items, the suggestion card and the other templated controls) live in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
