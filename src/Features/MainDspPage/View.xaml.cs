using System.Windows;
using System.Windows.Controls;

namespace AmpMonitor.Features.MainDspPage
{
    /// <summary>
    ///   Interaction logic for View.xaml
    /// </summary>
    public partial class View : Window
    {
        public View()
        {
            this.InitializeComponent();
        }
    }
}
