using System.Windows;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
    }
}
