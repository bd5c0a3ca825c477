/*
 * Wraps a digital channel and one of its subchannels as a selectable trigger entry with a display
 * name, or, when no channel is given, an entry labelled with the always-on resource string.
 */
using System;
using System.ComponentModel;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class TriggerEventChannel : Valmebex.MVVM.ViewModelSlim
    {
        public int Index { get; set; }
        public SubChannel SubChannel { get; set; }
        public DigitalChannel Channel { get; set; }

        public TriggerEventChannel(DigitalChannel channel, SubChannel subchannel)
        {
            if (channel != null)
            {
                Channel = channel;
                Index = channel.Index.ChannelNumber;
                SubChannel = subchannel;
                // Channel2 takes the number after its channel's own, so channel 3 gives Index 4
                // for Channel2 and 3 otherwise.
                if (subchannel == SubChannel.Channel2)
                    Index++;
                DisplayName = String.Format(Resources.String_DigitalChannel_ChannelHeader, Channel.Index.ChannelNumber.ToString() + SubChannel.ToString().ToLower());

            }
            else
            {
                // Here Index stays 0 and Channel stays null.
                DisplayName = Resources.String_ControlOutput_AlwaysOn;
            }
        }
    }
}
