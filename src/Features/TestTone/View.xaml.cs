using System.Windows;

namespace AmpMonitor.Features.TestTone
{
	public partial class View : Window
	{
		/// <summary>
		/// Window whose content is all declared in XAML.
		/// </summary>
		public View()
		{
			InitializeComponent();
		}
	}
}
