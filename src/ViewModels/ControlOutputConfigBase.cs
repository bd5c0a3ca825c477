using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.MVVM;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
  /// <summary>
  /// Shared event gate handling for control output configs. It tracks which digital channel gates
  /// the output and revalidates when that channel's sensor type or enabled state changes.
  /// </summary>
  public abstract class ControlOutputConfigBase : ViewModelBase, IConfigModule, IDataErrorInfo, IDisposable
  {
    #region Private

    private DateTime m_TempWindowStart;
    private DateTime m_TempWindowEnd;
    private bool m_WindowAlwaysEnabled;
    private TriggerEventChannel m_SelectedEventGateChannel;
    private bool m_IsPopulating;
    private int m_Index;

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets whether the control output is enabled.
    /// </summary>
    public abstract bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the window start time.
    /// </summary>
    public abstract DateTime WindowStart { get; set; }

    /// <summary>
    /// Gets or sets the window end time.
    /// </summary>
    public abstract DateTime WindowEnd { get; set; }

    public bool WindowAlwaysEnabled
    {
      get { return m_WindowAlwaysEnabled; }
      set
      {
        m_WindowAlwaysEnabled = value;

        // Switching on saves the current window times and clears them to default. Switching off
        // restores the saved times.
        if (value)
        {
          // Store pervious window values, and then disable the window times
          m_TempWindowEnd = WindowEnd;
          m_TempWindowStart = WindowStart;
          WindowEnd = WindowStart = default(DateTime);
        }
        else
        {
          // Re-enable the window times
          WindowEnd = m_TempWindowEnd;
          WindowStart = m_TempWindowStart;
        }

        OnPropertyChanged<bool>(() => WindowAlwaysEnabled);
      }
    }

    public TriggerEventChannel SelectedEventGateChannel
    {
      get { return m_SelectedEventGateChannel; }
      set
      {
        if (value != m_SelectedEventGateChannel)
        {
          // Both calls must run before the field is assigned. ToggleChannelEvents unsubscribes the
          // channel equal to the current selection and subscribes any other.
          ToggleChannelEvents(m_SelectedEventGateChannel);
          ToggleChannelEvents(value);
        }

        m_SelectedEventGateChannel = value;
        ValidateEventGateChannel();

        OnEventGateChannelChanged();
        OnPropertyChanged<TriggerEventChannel>(() => SelectedEventGateChannel);
      }
    }

    public bool IsPopulating
    {
      get { return m_IsPopulating; }
      set
      {
        m_IsPopulating = value;
        OnPropertyChanged<bool>(() => IsPopulating);
      }
    }

    /// <summary>
    /// Gets or sets the control output index.
    /// </summary>
    public int Index
    {
      get { return m_Index; }
      set
      {
        m_Index = value;
        OnPropertyChanged<int>(() => Index);
      }
    }

    #endregion

    #region Methods

    public virtual void HookEvents()
    {
    }

    /// <summary>
    /// Passing the current selection takes the unsubscribe branch of ToggleChannelEvents.
    /// </summary>
    public virtual void UnhookEvents()
    {
      ToggleChannelEvents(SelectedEventGateChannel);
    }

    /// <summary>
    /// Called when the event gate channel has been changed.
    /// </summary>
    protected abstract void OnEventGateChannelChanged();

    private void ToggleChannelEvents(TriggerEventChannel triggerChan)
    {
      if (triggerChan == null || triggerChan.Channel == null) return;

      // Whether to subscribe or unsubscribe is decided by comparison with the current selection,
      // so the result depends on when this is called.
      if (triggerChan == SelectedEventGateChannel)
      {
        triggerChan.Channel.DigitalCommand.SensorType.ValueChanged -=
          new FieldBase.ValueChangedDelegate(EventChannel_ValueChanged);
        triggerChan.Channel.DigitalCommand.Enabled.ValueChanged -=
          new FieldBase.ValueChangedDelegate(EventChannel_ValueChanged);
      }
        // New value
      else
      {
        triggerChan.Channel.DigitalCommand.SensorType.ValueChanged +=
          new FieldBase.ValueChangedDelegate(EventChannel_ValueChanged);
        triggerChan.Channel.DigitalCommand.Enabled.ValueChanged +=
          new FieldBase.ValueChangedDelegate(EventChannel_ValueChanged);
      }
    }

    /// <summary>
    /// Called when populating the command data to the view model.
    /// </summary>
    protected abstract void OnPopulate();


    #endregion

    #region IConfigurationModule

    /// <summary>
    /// Populates the data to the view model.
    /// </summary>
    public void Populate()
    {
      // If OnPopulate throws, IsPopulating stays true.
      IsPopulating = true;
      OnPopulate();
      IsPopulating = false;
    }

    /// <summary>
    /// Validates this instance.
    /// </summary>
    public virtual void Validate()
    {
      ValidateEventGateChannel();
    }

    #endregion

    #region Validation

    /// <summary>
    /// Checks whether the supplied event gate is valid.
    /// </summary>
    private bool ValidateEventGateChannel()
    {
      bool isValid = true;
      // Earlier errors are cleared first. With the output disabled or no gate channel, the gate
      // counts as valid.
      RemovePropertyErrors(GetPropertyNameFromExpression<TriggerEventChannel>(
        () => SelectedEventGateChannel));

      if (Enabled && SelectedEventGateChannel != null && 
        SelectedEventGateChannel.Channel != null)
      {
        EventType digitalEvents = EventType.NoEvent;

        // Any sub-channel other than Primary or Secondary keeps NoEvent and so fails validation.
        switch (SelectedEventGateChannel.SubChannel)
        {
          case SubChannel.Primary:
            digitalEvents = SelectedEventGateChannel.Channel.DigitalCommand.SensorType.DigitalEventsA;
            break;
          case SubChannel.Secondary:
            digitalEvents = SelectedEventGateChannel.Channel.DigitalCommand.SensorType.DigitalEventsB;
            break;
        }

        // A gate is valid only when its sub-channel produces events and the channel is enabled in
        // its configuration.
        isValid = digitalEvents != EventType.NoEvent;

        if (isValid)
        {
          isValid = SelectedEventGateChannel.Channel.Configuration.Enabled.Value.Value;
        }

        if (!isValid)
        {
          AddError(GetPropertyNameFromExpression<TriggerEventChannel>(() => SelectedEventGateChannel),
                   Resources.String_ControlOutput_NotEventChannel, false);
        }
      }

      // Raised even when nothing changed, so bound views pick up the updated errors.
      OnPropertyChanged<TriggerEventChannel>(() => SelectedEventGateChannel);

      return isValid;
    }

    #endregion
    
    #region Events

    /// <summary>
    /// Called when the event gate channel's sensor type or enabled state has changed, and the event gate must be revalidated.
    /// </summary>
    private void EventChannel_ValueChanged(object sender, ValueChangedEventsArgs<object> e)
    {
      ValidateEventGateChannel();
    }

    #endregion
  }
}
