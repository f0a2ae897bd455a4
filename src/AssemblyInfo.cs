using System.Windows;

// The controls that set their own default style key (the grid cells, QuickGridCell, SettingsButton)
// take their look from Themes/Generic.xaml in this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
