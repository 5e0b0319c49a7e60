using System.Windows;
using System.Windows.Controls;

namespace AmpMonitor.Features.Preset
{
    /// <summary>
    ///   Interaction logic for View.xaml
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class View : Window
    {
        public View()
        {
            this.InitializeComponent();
        }
    }
}
