/*
 * Code-behind whose constructor only loads the XAML layout: printer list, content grid, bottom bar
 * and two collapsed overlays.
 */
using De.Lantavo.BroadcastSearch;
using Dispatcher = System.Windows.Threading.Dispatcher;
using MessageBox = System.Windows.MessageBox;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
