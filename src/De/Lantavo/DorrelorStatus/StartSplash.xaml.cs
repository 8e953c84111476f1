/*
 * Code-behind for the splash control; its constructor only loads a layout holding one centered,
 * empty stack panel.
 */
using System.Windows.Controls;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// Interaction logic for StartSplash.xaml
    /// </summary>
    public partial class StartSplash : UserControl
    {
        public StartSplash()
        {
            InitializeComponent();
        }
    }
}
