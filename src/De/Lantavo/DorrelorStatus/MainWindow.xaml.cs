/*
 * Builds the window from XAML, then places a new MainView in its content control; mainContent
 * exists only after InitializeComponent has run.
 */
using System.Windows;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            
            mainContent.Content = new MainView();
        }
    }
}
