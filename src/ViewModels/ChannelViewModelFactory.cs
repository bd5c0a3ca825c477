/*
 * Maps a channel model to its view model by testing the channel's runtime type. Analogue, digital,
 * Modbus and RS485 channels each get their own view model class.
 */
namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public static class ChannelViewModelFactory
    {
        public static ChannelViewModel GetViewModel(Valmebex.MVVM.Threading.IContext context, DeltaLogger logger, Channel channel)
        {
            // The checks run in this order, so a channel that matches more than one type gets the
            // first match.
            if (channel is AnalogueChannel)
                return new AnalogueChannelViewModel(context, logger, channel as AnalogueChannel);
            else if (channel is DigitalChannel)
                return new DigitalChannelViewModel(context, logger, channel as DigitalChannel);
            else if (channel is ModbusChannel)
                return new ModbusChannelViewModel(context, logger, channel as ModbusChannel);
            else if (channel is RS485Channel)
                return new SerialChannelViewModel(context, logger, channel as RS485Channel);
            // Any other channel type returns null, so callers must check the result.
            return null;
        }
    }
}
