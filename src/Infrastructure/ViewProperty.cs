/*
 * Bindable value wrapper that raises PropertyChanged and can run an optional callback. Value is
 * for view edits: it notifies and then runs the callback. UpdateValue is for model pushes: it only
 * notifies, under both the "Value" and "UpdateValue" names. Both setters drop null and any value
 * equal to the current one, so rewriting the same value triggers nothing.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace AmpMonitor.Infrastructure
{
	public class ViewProperty<T> : INotifyPropertyChanged
	{
		private readonly Action mAction;
		/// <summary>
		/// The dispatcher of the thread that created the property, normally the UI thread.
		/// </summary>
		private readonly Dispatcher mDispatcher = Dispatcher.CurrentDispatcher;
		/// <summary>
		/// Starting with an empty delegate lets the setters invoke handlers without a null check.
		/// </summary>
		private PropertyChangedEventHandler mPropertyChanged = delegate { };
		private T mValue;

		public ViewProperty()
		{
		}

		public ViewProperty(Action action)
		{
			mAction = action;
		}

		public ViewProperty(T value)
			: this(value, null)
		{
		}

		public ViewProperty(T value, Action action)
		{
			mValue = value;
			mAction = action;
		}

		public T Value
		{
			get
			{
				return mValue;
			}
			set
			{
				// A null is dropped, so this setter can never clear the stored value.
				if (value == null) return;
				if (value.Equals(mValue)) return;

				mValue = value;
				// The notification fires before the callback, so bound views see the new value
				// first.
				mPropertyChanged(this, new PropertyChangedEventArgs("Value"));
				if (mAction != null)
					ExecuteAction();
			}
		}

		public T UpdateValue
		{
			get
			{
				return mValue;
			}
			set
			{
				if (value == null) return;
				if (value.Equals(mValue)) return;

				mValue = value;
				mPropertyChanged(this, new PropertyChangedEventArgs("Value"));
				mPropertyChanged(this, new PropertyChangedEventArgs("UpdateValue"));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				var handlers = mPropertyChanged;
				PropertyChangedEventHandler monitor;

				// Lock-free add: the combine is retried until no other thread has swapped the
				// handler list in between.
				do
				{
					monitor = handlers;
					var changedEventHandler = (PropertyChangedEventHandler)Delegate.Combine(monitor, value);
					handlers = Interlocked.CompareExchange(ref mPropertyChanged, changedEventHandler, monitor);
				}
				while (handlers != monitor);
			}

			remove
			{
				var handlers = mPropertyChanged;
				PropertyChangedEventHandler monitor;

				do
				{
					monitor = handlers;
					var changedEventHandler = (PropertyChangedEventHandler)Delegate.Remove(monitor, value);
					handlers = Interlocked.CompareExchange(ref mPropertyChanged, changedEventHandler, monitor);
				}
				while (handlers != monitor);
			}
		}

		private void ExecuteAction()
		{
			// The action runs on the creating thread: inline there, marshalled from any other.

			// Not on the Ui thread..
			if (mDispatcher != Dispatcher.CurrentDispatcher)
				mDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => mAction()));

			// Is on Ui thread
			else mAction();
		}

		/// <summary>
		/// Lets a ViewProperty be used wherever a T is expected; a null property throws
		/// NullReferenceException.
		/// </summary>
		public static implicit operator T(ViewProperty<T> val)
		{
			return val.mValue;
		}
	}
}
