/*
 * Main window; the constructor builds the XAML layout, and the load handler does nothing.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using AmpMonitor.Infrastructure;

#endregion


namespace AmpMonitor.Features.Main
{
  public partial class View : Window
  {
    public View()
    {
      InitializeComponent();
    }

    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        
    }
  }
}
