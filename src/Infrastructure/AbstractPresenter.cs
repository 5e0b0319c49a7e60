/*
 * Base for presenters that own one window. The window is created in the constructor, the model
 * becomes its DataContext when assigned, and closing the window disposes the presenter, which
 * raises Disposed once. Handlers for Disposed are added and removed with a lock-free
 * compare-and-swap loop.
 */
using System;
using System.Threading;
using System.Windows;
namespace AmpMonitor.Infrastructure
{
    public abstract class AbstractPresenter<TModel, TView> : IDisposable, IPresenter where TView : Window, new()
    {
        private TModel model;
        protected AbstractPresenter()
        {
            // The view exists before any derived constructor runs, so those constructors can
            // assign Model, whose setter writes View.DataContext.
            View = new TView();

            View.Closed += (sender, args) => Dispose();
        }
        protected TView View { get; set; }
        protected TModel Model
        {
            get { return model; }
            set
            {
                model = value;

                View.DataContext = model;
            }
        }

        public virtual void Dispose()
        {
            // Closing the window re-enters Dispose through the Closed handler, so only the first
            // call goes on.
            if (mIsDisposed) return;
            mIsDisposed = true;
            View.Close();
            // Disposed handlers run after the window has been closed.
            mDisposed();
        }

        DependencyObject IPresenter.View
        {
            get { return View; }
        }

        #region Result

        public object Result { get; protected set; }

        #endregion
        #region Show

        public void Show()
        {
            View.Show();
        }

        public void ShowDialog()
        {
            View.ShowDialog();
        }

        #endregion
        #region Disposed

        public event Action Disposed
        {
            add
            {
                // The loop re-reads the delegate and retries whenever another thread changed it
                // between the read and the compare-exchange, so no concurrent add or remove is
                // lost.
                Action original, current;
                do
                {
                    original = mDisposed;
                    current = (Action)Delegate.Combine(original, value);
                }
                while (original != Interlocked.CompareExchange(ref mDisposed, current, original));
            }
            remove
            {
                Action original, current;
                do
                {
                    original = mDisposed;
                    current = (Action)Delegate.Remove(original, value);
                }
                while (original != Interlocked.CompareExchange(ref mDisposed, current, original));
            }
        }

        #endregion
        #region Private Members

        /// <summary>
        /// The initial no-op delegate means Dispose can invoke mDisposed without a null check;
        /// outside code holds no reference to it, so it cannot remove it.
        /// </summary>
        private Action mDisposed = () =>
        {};

        private bool mIsDisposed;

        #endregion
    }
}
