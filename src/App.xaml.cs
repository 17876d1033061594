using System.Windows;
using CloudConnector.Utilities;

namespace CloudConnector
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
