/*
 * Stores and recalls DSP presets, either on the device or through .cfg files. The constructor sets
 * the application wait time to 1000 ms, and Dispose restores the default. All four Can facts are
 * true only while IsRunningCommand is false. A device recall sets it to true, and a thread-pool
 * wait clears it 3000 ms later. Preset text from the processor or from a file is cut into
 * 256-character pages and sent in PresetCommands of up to five pages each, with a pause after each
 * one.
 */
#region Using Directives

using System;
using System.Threading;
using AmpMonitor.Device.Commands;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Infrastructure;
using Microsoft.Win32;
using System.IO;

#endregion

namespace AmpMonitor.Features.Preset
{
  public class Presenter : AbstractPresenter<Model, View>
  {
    /// <summary>
    /// Serves both as the application wait time and as the pause after each preset packet.
    /// </summary>
    private readonly int mPollTime = 1000;
    private readonly AutoResetEvent wait = new AutoResetEvent(false);
    /// <summary>
    /// Page size used both for the chopped copy and for packet slicing.
    /// </summary>
    private int mPresetPageSizeBytes = 256;
    private int WaitAfterPreset = 3000;

    public Presenter()
    {
      Model = new Model();
      SetPollTime();
      IsRunningCommand = new ViewProperty<bool>();
    }

    public ViewProperty<bool> IsRunningCommand { get; private set; }

    /// <summary>
    /// Each read builds a new Fact; all four facts share the same predicate.
    /// </summary>
    public Fact CanStoreDsp
    {
      get { return GetState(); }
    }

    public Fact CanRecallDsp
    {
      get { return GetState(); }
    }

    public Fact CanStoreFile
    {
      get { return GetState(); }
    }

    public Fact CanRecallFile
    {
      get { return GetState(); }
    }

    private void SetPollTime()
    {
      App.SetWaitTime(mPollTime);
    }

    private void ResetPollTime()
    {
      App.SetDefaultWaitTime();
    }

    public override void Dispose()
    {
      ResetPollTime();
      base.Dispose();
    }

    /// <summary>
    /// The Fact re-raises its Value change whenever IsRunningCommand raises PropertyChanged, so
    /// bound controls re-enable once the value returns to false.
    /// </summary>
    private Fact GetState()
    {
      return new Fact(IsRunningCommand, () => !IsRunningCommand.Value);
    }

    /// <summary>
    /// Clears the busy flag whether or not the wait timed out.
    /// </summary>
    private void WaitOver(object sender, bool timeout)
    {
      IsRunningCommand.UpdateValue = false;
    }

    public void OnStoreDsp()
    {
      // A negative index means no preset is selected, so nothing happens.
      if (Model.SelectedPreset.Value < 0)
        return;

      var processor = DspProcessor.GetInstance();
      // If the processor returns null or empty text, nothing is sent.
      var presetData = processor.SendDspPreset(Model.SelectedPreset.Value, PresetSendType.SendToSocket);
      if (string.IsNullOrEmpty(presetData))
        return;
      
      ProcessPresetData(presetData);
    }

    public void OnRecallDsp()
    {
      if (Model.SelectedPreset.Value < 0)
        return;

      IsRunningCommand.UpdateValue = true;

      // Indices 0–3 map to presets 1–4. Other indices send no command, but the busy flag is still
      // set and later cleared.
      switch (Model.SelectedPreset.Value)
      {
        case 0:
        CommandBus.Execute(new Preset1RecallCommand());
        break;
        case 1:
        CommandBus.Execute(new Preset2RecallCommand());
        break;
        case 2:
        CommandBus.Execute(new Preset3RecallCommand());
        break;
        case 3:
        CommandBus.Execute(new Preset4RecallCommand());
        break;
      }

      // wait is never set in this class, so with executeOnlyOnce the callback runs once after the
      // 3000 ms timeout.
      ThreadPool.RegisterWaitForSingleObject(wait, WaitOver, null, WaitAfterPreset, true);
    }

    public void OnStoreFile()
    {
      if (Model.SelectedPreset.Value < 0)
        return;

      var processor = DspProcessor.GetInstance();
      // With index 0 selected, the dialog suggests preset1.cfg in the application base directory.
      var presetData = processor.SendDspPreset(Model.SelectedPreset.Value, PresetSendType.SendToFile);

      // Save file ask for new preset info
      var saveFileDialog = new SaveFileDialog
      {
          Title = "Save Preset Configuration To File",
          Filter = "CFG files (*.cfg)|*.CFG|All files (*.cfg)|*.*",
          FileName = string.Format("preset{0}.cfg", Model.SelectedPreset.Value + 1),
          DefaultExt = "cfg",
          InitialDirectory = GetCurrentDirectory()
      };
      
      if (saveFileDialog.ShowDialog() == true)
      {
          var filePath = saveFileDialog.FileName;
          // The text is written followed by CR/LF; ProcessPresetData drops two trailing characters
          // when the length is not a whole number of pages.
          File.WriteAllText(filePath, presetData + "\r\n");
          // Also writes one page per line to a fixed relative file name, which the next store
          // overwrites.
          WritePresetToFile(presetData);
      }
    }

    public void OnRecallFile()
    {
        SendPreset();
    }

    private string GetCurrentDirectory()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    public void SendPreset()
    {
      if (Model.SelectedPreset.Value < 0)
        return;

      var openFileDialog = new OpenFileDialog
      {
          Multiselect = false,
          InitialDirectory = GetCurrentDirectory(),
          Filter = "CFG files (*.cfg)|*.CFG|All files (*.cfg)|*.*",
          FileName = string.Format("preset{0}.cfg", Model.SelectedPreset.Value + 1),
          DefaultExt = "cfg",
          };

      if (openFileDialog.ShowDialog() == true)
      {
          var filePath = openFileDialog.FileName;

          var inputs = File.ReadAllLines(filePath);

          // A file must hold exactly one line; any other count returns silently. ReadAllLines
          // removes the line terminator.
          if (inputs.Length != 1)
              return;

          var preset = inputs[0];

          ProcessPresetData(preset);
      }

    }

    /// <summary>
    /// Ceiling division: 600 / 256 gives 2 with remainder 88, so the result is 3. A modulo of zero
    /// throws DivideByZeroException.
    /// </summary>
    private int RoundUp(int size, int modulo)
    {
      var result = size/modulo;
      if (size%modulo > 0)
        result++;

      return result;
    }

    private string GetNextFilename()
    {
        return "presetChopped.txt";
    }

    private void WritePresetToFile(string presetData)
    {
        // Save to file
        using (var file = new StreamWriter(GetNextFilename()))
        {
            // Round up the number of preset pages to send
            var presetPages = RoundUp(presetData.Length, mPresetPageSizeBytes);

            for (var messageIndex = 0; messageIndex < presetPages; messageIndex++)
            {
                var pageStart = messageIndex * mPresetPageSizeBytes;
                var substring = presetData.Substring(pageStart, mPresetPageSizeBytes);
                file.WriteLine(substring);
            }
        }
    }

    private void ProcessPresetData(string preset)
    {
      var shortWaitAfterSend = new AutoResetEvent(false);

      // number of pages to send at a time
      var messageLength = 5;

      // Only text whose characters 12–17 read "preset" is sent; anything else does nothing.
      if (preset.Substring(12, 6) == "preset")
      {
        // strip CR/LF off the end if the file was modified
        var tempLength = preset.Length;

        // For example, a length of 1282 becomes 1280, which is 5 pages.
        if (tempLength%mPresetPageSizeBytes != 0)
          tempLength -= 2;

        // Round up the number of preset pages to send
        var presetPages = RoundUp(tempLength, mPresetPageSizeBytes);

        // Round up the number of messages to send
        var messagesToSend = RoundUp(presetPages, messageLength);

        // Get the modulo of the pages/messageLength
        var modulo = presetPages%messageLength;
        var adjustedMessageLength = messageLength;

        // With 1792 characters and preset index 0: that is 7 pages, so 2 messages with remainder
        // 2. Message 0 carries header "301000005" and characters 0–1279. Message 1 carries header
        // "301005002" and 512 characters starting at 1280. The middle three digits are the first
        // page number.
        for (var messageIndex = 0; messageIndex < messagesToSend; messageIndex++)
        {
          var packetPages = messageIndex*messageLength;

          // Set the message length to the modulo on the last message
          if (messageIndex == messagesToSend - 1 && modulo != 0)
            adjustedMessageLength = modulo;

          var packetPresetString = "3" +
                                   string.Format("{0:00}", ((int) Model.SelectedPreset + 1)) +
                                   string.Format("{0:000}", packetPages) +
                                   string.Format("{0:000}", adjustedMessageLength);

          var pageStart = messageIndex * mPresetPageSizeBytes * messageLength;
          var adjustedBufferSize = mPresetPageSizeBytes * adjustedMessageLength;
          var substring = preset.Substring(pageStart, adjustedBufferSize);

          packetPresetString += substring;
          CommandBus.Execute(new PresetCommand(packetPresetString));

          // The event is local and never signalled, so this is always a 1000 ms pause, during
          // which the caller is blocked.
          shortWaitAfterSend.WaitOne(mPollTime);
        }

        // After the last packet, the caller is blocked for another 6500 ms.
        shortWaitAfterSend.WaitOne(6500);
      }
    }
  }
}
