/*
 * Wraps a plain action and an optional Fact as a WPF ICommand. CanExecute reads the Fact's current
 * Value. Every PropertyChanged on the Fact raises CanExecuteChanged through the dispatcher of the
 * thread that built the command.
 */
namespace AmpMonitor.Design.Commands
{
    using System;

    using AmpMonitor.Infrastructure;

    using System.Windows.Input;
    using System.Windows.Threading;

    public class DelegatingCommand : ICommand
    {
        private readonly Action action;

        private readonly Fact canExecute;

        public DelegatingCommand(Action action, Fact canExecute)
        {
            this.action = action;
            this.canExecute = canExecute;
            // Captured in the constructor so CanExecuteChanged handlers run through this thread's
            // dispatcher, whatever thread raises the Fact change.
            var dispatcher = Dispatcher.CurrentDispatcher;

            if (canExecute != null)
            {
                canExecute.PropertyChanged += delegate { dispatcher.Invoke(this.CanExecuteChanged, this, EventArgs.Empty); };
            }
        }

        /// <summary>
        /// Starting with an empty handler means the Invoke in the constructor never receives a null
        /// delegate.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };

        public void Execute(object parameter)
        {
            this.action();
        }

        public bool CanExecute(object parameter)
        {
            // Without a Fact the command is always enabled.
            if (this.canExecute == null)
            {
                return true;
            }
            return this.canExecute.Value;
        }
    }
}
