using System.Windows;
using CloudConnector.Utilities;

// Themes/Generic.xaml holds the templates of the controls that override DefaultStyleKey.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace CloudConnector
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
