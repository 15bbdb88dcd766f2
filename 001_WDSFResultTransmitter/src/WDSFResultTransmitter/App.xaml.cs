using System.Windows;
using TPSModel;

namespace WDSFResultTransmitter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
    }
}
