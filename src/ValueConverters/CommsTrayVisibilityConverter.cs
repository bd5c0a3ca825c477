namespace Valmebex.Logger.DeltaSeries.UI.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Valmebex.UILibrary.Wpf;

    /// <summary>
    /// Used to convert a logger to the visibility of the communications log in the comms tray.
    /// </summary>
    [ValueConversion(sourceType: typeof(DeltaLogger), targetType: typeof(Visibility))]
    public class CommsTrayVisibilityConverter : GenericValueConverter<DeltaLogger, Visibility>
    {
        /// <summary>
        /// Converts the specified value to a comms tray VISIBILITY.
        /// </summary>
        /// <param name="value">The logger to convert.</param>
        /// <param name="targetType">Must be System.Windows.Visibility</param>
        /// <param name="parameter">None required.</param>
        /// <param name="culture">None required.</param>
        /// <returns>A System.Windows.Visibility describing if the comms log should be visible on the status bar or not.</returns>
        public override Visibility OnConvert(DeltaLogger value, Type targetType, object parameter, CultureInfo culture) 
        {
            // With no logger bound, the comms log stays visible, as it does for any logger with a
            // modem or a connection.
            if (value != null)
            {
                // The log is collapsed only when the logger has no modem and is also disconnected.
                // Either a modem or a live connection keeps it shown.
                if (!value.Config.LoggerInformation.HasModem.Value.Value && !value.IsConnected)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Not implemented; not valid for binding at present.
        /// </summary>
        /// <param name="value">Cannot be null.</param>
        /// <param name="targetType">Must be DeltaLogger.</param>
        /// <param name="parameter">None required.</param>
        /// <param name="culture">None required.</param>
        /// <returns>Returned value will be of type DeltaLogger.</returns>
        public override DeltaLogger OnConvertBack(Visibility value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because converting back always throws.
            throw new NotImplementedException();
        }
    }
}
