using System.Windows;

namespace AmpMonitor.Features.CobraNetPage
{
	public partial class View : Window
	{
		/// <summary>
		/// Window whose content and buttons are all declared in XAML.
		/// </summary>
		public View()
		{
			InitializeComponent();
		}
	}
}
