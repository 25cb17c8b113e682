using System.Windows;
using System.Windows.Controls;

namespace Maestro.CashRegister.App
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Window
    {
    }
}
