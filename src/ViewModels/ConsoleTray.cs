/*
 * Runs a diagnostic console against the logger's comms device. SendCommand sends the typed text
 * and puts it at the front of a history list, and the previous and next commands walk that list.
 * Traffic reported by the device's Activity event is appended to a text buffer exposed as Output.
 * The Activity handler is attached only while the logger is connected, and m_HasActivityEvent
 * stops HookEvents and Logger_Connected from attaching it twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valmebex.Communications.USB;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using System.Windows;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
  public class ConsoleTray : LoggerConfigTrayModule
  {

    #region Private Fields

    /// <summary>
    /// Index into m_InputHistory of the entry shown in Input. 0 is the most recent send, and larger
    /// values are older.
    /// </summary>
    private int m_InputHistoryLocation;
    private List<string> m_InputHistory = new List<string>();

    /// <summary>
    /// True when received data was the last thing appended, so the next received chunk continues
    /// the same line. A send or a warning sets it false.
    /// </summary>
    private bool m_LastOutputWasData = true;
    private StringBuilder m_Output = new StringBuilder();
    private string m_Input = string.Empty;

    private RelayCommand m_SendCommand;
    private RelayCommand m_ClearCommand;
    private RelayCommand m_PreviousInputCommand;
    private RelayCommand m_NextInputCommand;

    private bool m_AutoScroll = true;
    private bool m_ReuseInput = true;
    /// <summary>
    /// Set when CommsDevice_Activity is attached and cleared on unhook or disconnect, so no path
    /// subscribes the handler a second time.
    /// </summary>
    private bool m_HasActivityEvent;

    #endregion

    #region Public Properties

    public bool ReuseInput
    {
      get { return m_ReuseInput; }
      set
      {
        m_ReuseInput = value;
        OnPropertyChanged("ReuseInput");
      }
    }

    public bool AutoScroll
    {
      get { return m_AutoScroll; }
      set
      {
        m_AutoScroll = value;
        OnPropertyChanged("AutoScroll");
      }
    }

    public RelayCommand NextInputCommand
    {
      get { return m_NextInputCommand; }
      set
      {
        m_NextInputCommand = value;
        OnPropertyChanged("NextInputCommand");
      }
    }

    public RelayCommand PreviousInputCommand
    {
      get { return m_PreviousInputCommand; }
      set
      {
        m_PreviousInputCommand = value;
        OnPropertyChanged("PreviousInputCommand");
      }
    }

    public RelayCommand ClearCommand
    {
      get { return m_ClearCommand; }
      set
      {
        m_ClearCommand = value;
        OnPropertyChanged("ClearCommand");
      }
    }

    public RelayCommand SendCommand
    {
      get { return m_SendCommand; }
      set
      {
        m_SendCommand = value;
        OnPropertyChanged("SendCommand");
      }
    }

    public string Input 
    { 
      get { return m_Input; }
      set
      {
        m_Input = value;
        OnPropertyChanged("Input");
      }
    }

    /// <summary>
    /// Rebuilt from the StringBuilder on every read, so each buffer change must raise the Output
    /// notification itself.
    /// </summary>
    public string Output
    {
      get { return m_Output.ToString(); }
    }

    #endregion

    #region Construction

    public ConsoleTray(DeltaLogger logger, IContext context)
      : base(logger, context)
    {
      // Sending is only allowed while the logger exists and is connected, as checked by
      // CanSendCommandExecute.
      SendCommand = new RelayCommand(SendCommandExecuted, CanSendCommandExecute);
      ClearCommand = new RelayCommand(p => ClearOutput());
      PreviousInputCommand = new RelayCommand(p => PreviousInputCommandExecuted());
      NextInputCommand = new RelayCommand(p => NextInputCommandExecuted());
      AutoScroll = true;
      ReuseInput = true;
      DisplayName = Resources.String_TrayTitle_Diagnostic;
    }

    #endregion

    #region Public Methods

    public override void HookEvents()
    {
      // Attaches now if already connected; otherwise Logger_Connected attaches once a connection
      // is made.
      if (Logger.IsConnected && !m_HasActivityEvent)
      {
        m_HasActivityEvent = true;
        Logger.CommsDevice.Activity += CommsDevice_Activity;
      }

      Logger.Connected += Logger_Connected;
      Logger.Disconnected += Logger_Disconnected;
    }

    public override void UnhookEvents()
    {
      // The comms device may be absent when not connected, so the handler is only detached if
      // there is one.
      if (Logger.CommsDevice != null)
      {
        Logger.CommsDevice.Activity -= CommsDevice_Activity;
      }
      m_HasActivityEvent = false;

      Logger.Connected -= Logger_Connected;
      Logger.Disconnected -= Logger_Disconnected;
    }

    public override void Populate()
    {
     
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Moves toward older entries. After sending a, b and c, the history is [c, b, a] with the
    /// location at 0, so two presses show b and then a. A third press does nothing, because 3 is
    /// not less than Count.
    /// </summary>
    private void PreviousInputCommandExecuted()
    {
      if (m_InputHistoryLocation + 1 < m_InputHistory.Count)
      {
        m_InputHistoryLocation++;
        Input = m_InputHistory[m_InputHistoryLocation];
      }
    }

    /// <summary>
    /// Moves toward newer entries and stops at index 0, the latest send.
    /// </summary>
    private void NextInputCommandExecuted()
    {
      if (m_InputHistoryLocation - 1 >= 0)
      {
        m_InputHistoryLocation--;
        Input = m_InputHistory[m_InputHistoryLocation];
      }
    }

    private void SendCommandExecuted(object args)
    {
      if (!string.IsNullOrEmpty(Input))
      {
        string msg = Input;
        Logger.CommsDevice.SendAsync(msg);

        // The newest command goes to the front and the cursor resets to it, so Previous next shows
        // the command sent before this one.
        m_InputHistory.Insert(0, msg);
        m_InputHistoryLocation = 0;

        // With ReuseInput on, the sent text stays in the box so it can be sent again.
        if (!ReuseInput)
        {
          Input = string.Empty;
        }
      }
    }

    private bool CanSendCommandExecute(object args)
    {
      return Logger != null && Logger.IsConnected;
    }

    private void ClearOutput()
    {
      m_Output.Remove(0, m_Output.Length);
      OnPropertyChanged("Output");
    }

    /// <summary>
    /// Once the buffer passes 10000 characters, as many characters as the new data holds are
    /// dropped from the front. For example, a buffer of 10005 characters gaining 20 loses its first
    /// 20 and stays at 10005.
    /// </summary>
    private void AppendToOutput(string data)
    {
      if (IsOutputTooLong())
      {
        m_Output.Remove(0, data.Length);
      }

      m_Output.Append(data);
      OnPropertyChanged("Output");
    }

    /// <summary>
    /// Trims the same way as AppendToOutput, but ends the text with a line terminator.
    /// </summary>
    private void AppendLineToOutput(string data)
    {
      if (IsOutputTooLong())
      {
        m_Output.Remove(0, data.Length);
      }

      m_Output.AppendLine(data);
      OnPropertyChanged("Output");
    }

    private bool IsOutputTooLong()
    {
      // Goes through Output, so the whole buffer is turned into a string on each check.
      return Output.Length > 10000;
    }

    #endregion

    #region Events
        
    private void Logger_Connected(ConnectionChangedEventArgs e)
    {
      if (Logger.IsConnected && !m_HasActivityEvent)
      {
        m_HasActivityEvent = true;
        Logger.CommsDevice.Activity += CommsDevice_Activity;
      }
    }

    /// <summary>
    /// Clears the flag so the next Connected event can attach the handler again.
    /// </summary>
    private void Logger_Disconnected(ConnectionChangedEventArgs e)
    {
      Logger.CommsDevice.Activity -= CommsDevice_Activity;
      m_HasActivityEvent = false;
    }

    private void CommsDevice_Activity(USBDevice sender, InputReceivedEventArgs e)
    {
      // The hh format is a 12-hour clock, so morning and afternoon times print alike.
      string timestamp = e.TimeStamp.ToString("[hh:mm:ss.ffff]");
      // CR and LF are stripped from both ends, and the switch below adds line breaks instead.
      string data = e.Data.Trim(new char[]{'\r', '\n'});

      switch (e.OutputType)
      {
        // Received data joins the current line, or starts a new line when a send or warning was
        // the last thing written.
        case OutputType.Receive:
        {
          if (m_LastOutputWasData)
          {
            AppendToOutput(data);
          }
          else
          {
            AppendToOutput(Environment.NewLine + data);
          }

          m_LastOutputWasData = true;
          break;

        }
        // Sends and warnings each start a new timestamped line and mark that the next received
        // data needs a line of its own.
        case OutputType.Send:        
          AppendToOutput(
            Environment.NewLine + string.Format("{0} {1}", timestamp, data));
          m_LastOutputWasData = false;
          break;
        case OutputType.Warning:
          AppendToOutput(Environment.NewLine + string.Format("{0} {1}", timestamp, data));
          m_LastOutputWasData = false;
          break;
      }
    }
    #endregion
  }
}
