/*
 * Window code-behind whose constructor only builds its XAML-declared contents.
 */
using System.Windows;

namespace AmpMonitor.Features.MatrixRouter
{
	public partial class View : Window
	{
		public View()
		{
			InitializeComponent();
		}
	}
}
