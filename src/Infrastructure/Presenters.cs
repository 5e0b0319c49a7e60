using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using AmpMonitor.Design.Commands;

namespace AmpMonitor.Infrastructure
{
    /// <summary>
    /// Opens a page by the name of its Features folder: creates that folder's Presenter, binds
    /// each named button of its view to the presenter's On&lt;Name&gt; (enabled by Can&lt;Name&gt;
    /// where there is one), and shows it modally.
    /// </summary>
    public static class Presenters
    {
        public static void ShowDialog(string name)
        {
            Show(Create(name));
        }

        /// <summary>
        /// For the per-channel pages, whose presenter is set up by Initialize(channel) first.
        /// </summary>
        public static void ShowDialog(string name, int channel)
        {
            var presenter = Create(name);
            presenter.GetType().GetMethod("Initialize").Invoke(presenter, new object[] { channel });
            Show(presenter);
        }

        private static IPresenter Create(string name)
        {
            var type = Type.GetType(string.Format("AmpMonitor.Features.{0}.Presenter", name), true);
            return (IPresenter)Activator.CreateInstance(type);
        }

        private static void Show(IPresenter presenter)
        {
            BindButtons(presenter, presenter.View);
            presenter.ShowDialog();
        }

        private static void BindButtons(IPresenter presenter, object element)
        {
            var button = element as ButtonBase;
            if (button != null && !string.IsNullOrEmpty(button.Name))
            {
                var type = presenter.GetType();
                var action = type.GetMethod("On" + button.Name, Type.EmptyTypes);
                if (action != null)
                {
                    var canExecute = type.GetProperty("Can" + button.Name);
                    button.Command = new DelegatingCommand(() => action.Invoke(presenter, null),
                        canExecute == null ? null : (Fact)canExecute.GetValue(presenter));
                }
            }

            var parent = element as DependencyObject;
            if (parent == null) return;

            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                BindButtons(presenter, child);
            }
        }
    }
}
