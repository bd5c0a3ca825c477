/*
 * Edits a regular control output command. Each editable property keeps its own field and, unless
 * IsPopulating is set, also writes the value into the matching part of the wrapped
 * RegularControlOutput. The base class's Populate sets IsPopulating, calls OnPopulate to copy
 * values out of the command, and then clears the flag, so loading does not write the same values
 * back. A change of the selected event gate channel stores that channel's index in the command's
 * EventGate.
 */
using System;
using Valmebex.Logger.DeltaSeries.Commands;
using System.ComponentModel;
using Valmebex.Logger.DeltaSeries;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.Logger.DeltaSeries.UI;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
  public class RegularControlOutputConfig : ControlOutputConfigBase
  {
    #region Private Fields

    private bool m_Enabled;
    private bool m_EventGateTriggerState;
    private DateTime m_WindowStart;
    private DateTime m_WindowEnd;
    private TimeInterval m_RepeatInterval;
    private RegularControlOutput m_Command;

    #endregion

    #region Construction

    public RegularControlOutputConfig(RegularControlOutput regularCommand)
      : base()
    {
      DisplayName = Resources.String_ControlOutput_RegularOutput;
      Command = regularCommand;
      // The output index follows the command's number.
      Index = Command.Number;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets whether the control output is enabled.
    /// </summary>
    public override bool Enabled 
    { 
      get { return m_Enabled; }
      set
      {
        // Validate runs on every change, even while populating, because whether the output is
        // enabled decides if the event gate channel is checked at all.
        m_Enabled = value;
        if (!IsPopulating)
        {
          Command.Enabled.Value = value;
        }
        Validate();

        OnPropertyChanged<bool>(() => Enabled);
      }
    }

    /// <summary>
    /// Writes to EventGate.TriggerState directly rather than through a Value field like the other
    /// properties.
    /// </summary>
    public bool EventGateTriggerState 
    {
      get { return m_EventGateTriggerState; }
      set
      {
        m_EventGateTriggerState = value;
        if (!IsPopulating)
        {
          Command.EventGate.TriggerState = value;
        }
        OnPropertyChanged<bool>(() => EventGateTriggerState);
      }
    }

    /// <summary>
    /// Gets or sets the window start time.
    /// </summary>
    public override DateTime WindowStart 
    {
      get { return m_WindowStart; }
      set
      {
        m_WindowStart = value;
        if (!IsPopulating)
        {
          Command.WindowStart.Value = value;
        }
        OnPropertyChanged<DateTime>(() => WindowStart);
      }
    }

    /// <summary>
    /// Gets or sets the window end time.
    /// </summary>
    public override DateTime WindowEnd 
    {
      get { return m_WindowEnd; }
      set
      {
        m_WindowEnd = value;
        if (!IsPopulating)
        {
          Command.WindowEnd.Value = value;
        }
        OnPropertyChanged<DateTime>(() => WindowEnd);
      }
    }

    public TimeInterval RepeatInterval 
    { 
      get { return m_RepeatInterval; }
      set
      {
        m_RepeatInterval = value;
        if (!IsPopulating)
        {
          Command.RepeatInterval.Value = value;
        }
        OnPropertyChanged<TimeInterval>(() => RepeatInterval);
      }
    }

    public RegularControlOutput Command 
    { 
      get { return m_Command; }
      set 
      { 
        m_Command = value;
        OnPropertyChanged<RegularControlOutput>(() => Command);
      }
    }

    #endregion

    #region ControlOutputConfigBase Implementation

    public override void HookEvents()
    {
    }

    /// <summary>
    /// These empty overrides replace the base versions, so the base UnhookEvents, which detaches
    /// the event gate channel's handlers, does not run for this class.
    /// </summary>
    public override void UnhookEvents()
    {
    }

    /// <summary>
    /// Called when populating the command data to the view model.
    /// </summary>
    protected override void OnPopulate()
    {
      // Each assignment goes through its property setter, so change notifications fire, but
      // IsPopulating keeps the values from being written back into Command.
      Enabled = Command.Enabled.Value.Value;
      EventGateTriggerState = Command.EventGate.TriggerState;

      WindowStart = Command.WindowStart.Value;
      WindowEnd = Command.WindowEnd.Value;
      RepeatInterval = Command.RepeatInterval.Value;
    }

    /// <summary>
    /// Called when the event gate channel has been changed.
    /// </summary>
    protected override void OnEventGateChannelChanged()
    {
      // Skipped during populate and when the selection is cleared, so a null selection leaves the
      // command's existing event channel in place.
      if (!IsPopulating && SelectedEventGateChannel != null)
      {
        Command.EventGate.EventChannel = SelectedEventGateChannel.Index;
      }
    }

    #endregion
  }
}
