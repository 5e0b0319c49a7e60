using System.Windows;
using System.Windows.Controls;

namespace AmpMonitor.Features.Preset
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
