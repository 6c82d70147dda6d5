using System.Windows;

namespace DisplayAlign
{
    /// <summary>
    /// The program's start: App.xaml holds the shared brushes and opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
