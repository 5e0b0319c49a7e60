using System.Windows;

namespace AmpMonitor.Infrastructure
{
    /// <summary>
    /// A presenter as Presenters sees it: its window, to bind the buttons, and a modal show.
    /// </summary>
    public interface IPresenter
    {
        DependencyObject View { get; }

        void ShowDialog();
    }
}
