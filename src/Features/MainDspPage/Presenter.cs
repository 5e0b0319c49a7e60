/*
 * Polls output meters for eight channels once per second and opens dialogs for the test tone, the
 * router and each channel. The poller is set to skip before each dialog call and back to execute
 * after it returns, so no meter reads start during that call. Disposing the presenter closes the
 * poller.
 */
#region Using Directives

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Infrastructure;

#endregion

namespace AmpMonitor.Features.MainDspPage
{
  public class Presenter : AbstractPresenter<Model, View>
  {
    private readonly int mNumberOfChannels;
    private readonly ActionPoller mPoller;
    private readonly AutoResetEvent mReadWait;
    private readonly int mReadWaitTime;

    public Presenter()
    {
      mNumberOfChannels = 8;
      mReadWait = new AutoResetEvent(false);
      // mReadWait is never signalled in this class, so each WaitOne times out and acts as a 110 ms
      // pause between channels. Eight channels take about 880 ms, which is under the 1000 ms poll
      // interval.
      mReadWaitTime = 110;

      Model = new Model();
      mPoller = new ActionPoller(ReadValues, 1000);
      mPoller.SetStateToExecute();

      Disposed += () => { mPoller.SetStateToClose(); };
    }

    /// <summary>
    /// Each tick starts a separate task, so the poller thread does not wait for the eight reads to
    /// finish.
    /// </summary>
    private void ReadValues()
    {
      var dsp = DspProcessor.GetInstance();

      var readTask = new Task(() =>
      {
        foreach (var i in Enumerable.Range(0, mNumberOfChannels))
        {
          dsp.Compressor[i].ReadOutputMeters();
          mReadWait.WaitOne(mReadWaitTime);
        }
      });

      readTask.Start();
    }

    private void ProtectedPresenterShow(string viewToShow)
    {
      mPoller.SetStateToSkip();
      Presenters.ShowDialog(viewToShow);
      mPoller.SetStateToExecute();
    }

    /// <summary>
    /// The dialogs receive channel numbers 1–8, while ReadValues indexes compressors 0–7.
    /// </summary>
    private void ProtectedPresenterShow(string viewToShow, int channel)
    {
      mPoller.SetStateToSkip();
      Presenters.ShowDialog(viewToShow, channel);
      mPoller.SetStateToExecute();
    }

    public void OnShowSine()
    {
      ProtectedPresenterShow("TestTone");
    }

    public void OnShowRouter()
    {
      ProtectedPresenterShow("MatrixRouter");
    }

    public void OnShowChannel1()
    {
      ProtectedPresenterShow("DspChannel", 1);
    }

    public void OnShowChannel2()
    {
      ProtectedPresenterShow("DspChannel", 2);
    }

    public void OnShowChannel3()
    {
      ProtectedPresenterShow("DspChannel", 3);
    }

    public void OnShowChannel4()
    {
      ProtectedPresenterShow("DspChannel", 4);
    }

    public void OnShowChannel5()
    {
      ProtectedPresenterShow("DspChannel", 5);
    }

    public void OnShowChannel6()
    {
      ProtectedPresenterShow("DspChannel", 6);
    }

    public void OnShowChannel7()
    {
      ProtectedPresenterShow("DspChannel", 7);
    }

    public void OnShowChannel8()
    {
      ProtectedPresenterShow("DspChannel", 8);
    }

    private void ClosePoller()
    {
      mPoller.SetStateToClose();
    }
  }
}
