/*
 * A boolean recomputed from its predicate on every read. It raises a Value change whenever the
 * observed object reports any property change, so bindings re-query it.
 */
#region Using Directives

using System;
using System.ComponentModel;

#endregion

namespace AmpMonitor.Infrastructure
{
  public class Fact : INotifyPropertyChanged
  {
    private readonly Func<bool> mPredicate;

    public Fact(INotifyPropertyChanged observable, Func<bool> predicate)
    {
      mPredicate = predicate;
      observable.PropertyChanged +=
        (sender, args) => PropertyChanged(
        this,
        new PropertyChangedEventArgs("Value"));
    }

    public bool Value
    {
      get { return mPredicate(); }
    }

    /// <summary>
    /// The empty default handler lets the constructor's lambda raise the event without a null
    /// check.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };
  }
}
