/*
 * A RadioButton whose checked and toggle overrides skip the base handlers, so clicks neither
 * change IsChecked nor raise Checked.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

#endregion

namespace AmpMonitor.Features.MatrixRouter
{
  public class DataBoundRadioButton : RadioButton
  {
    protected override void OnChecked(RoutedEventArgs e)
    {
    }

    protected override void OnToggle()
    {
    }
  }
}
