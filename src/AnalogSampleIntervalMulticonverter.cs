namespace Valmebex.Logger.DeltaSeries.UI {
    
    /// <summary>
    /// Bridges a single TimeInterval edit back to three bound sources. Convert shows only the first
    /// binding's value, and ConvertBack fans a chosen interval out to all three.
    /// </summary>
    public class AnalogSampleIntervalMulticonverter : System.Windows.Data.IMultiValueConverter {
        
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The remaining bound values are ignored. An empty values array throws
            // IndexOutOfRangeException.
            return values[0];
        }
        
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            // Any value that is not a TimeInterval, including null, falls through to the
            // NotSupportedException below.
            if ((value is TimeInterval)) {
                // Slot 0 always gets the chosen interval. Slots 1 and 2 always get the same mapped
                // interval.
                object[] convertedValues = new object[3];
                convertedValues[0] = value;
                // A TimeInterval with no case here leaves slots 1 and 2 null. Adding an enum
                // member needs a matching case if the other sources must receive a value.
                switch ((TimeInterval)value) {
                    case TimeInterval.OnePerMinuteStartAtTime:
                        convertedValues[1] = TimeInterval.OnePerMinuteStartAtTime;
                        break;
                    case TimeInterval.OnePerMinute00Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute00Secs;
                        break;
                    case TimeInterval.OnePerMinute10Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute00Secs;
                        break;
                    case TimeInterval.OnePerMinute20Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute00Secs;
                        break;
                    case TimeInterval.OnePerMinute30Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute00Secs;
                        break;
                    case TimeInterval.OnePerMinute40Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute10Secs;
                        break;
                    case TimeInterval.OnePerMinute50Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute20Secs;
                        break;
                    case TimeInterval.OnePerMinute15Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute30Secs;
                        break;
                    case TimeInterval.OnePerMinute45Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute30Secs;
                        break;
                    case TimeInterval.OnePerMinute05Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute40Secs;
                        break;
                    case TimeInterval.OnePerMinute25Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute15Secs;
                        break;
                    case TimeInterval.OnePerMinute35Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute45Secs;
                        break;
                    case TimeInterval.OnePerMinute55Secs:
                        convertedValues[1] = TimeInterval.OnePerMinute45Secs;
                        break;
                    case TimeInterval.OnePerEverySecond:
                        convertedValues[1] = TimeInterval.OnePerMinute25Secs;
                        break;
                    case TimeInterval.OnePerEvery30Seconds:
                        convertedValues[1] = TimeInterval.OnePerMinute35Secs;
                        break;
                    case TimeInterval.OnePerEvery5Seconds:
                        convertedValues[1] = TimeInterval.OnePerMinute55Secs;
                        break;
                    case TimeInterval.OnePerEvery7Seconds:
                        convertedValues[1] = TimeInterval.OnePerMinute55Secs;
                        break;
                    case TimeInterval.OnePerEvery15Seconds:
                        convertedValues[1] = TimeInterval.OnePerMinute55Secs;
                        break;
                    case TimeInterval.OnePerEvery2Seconds:
                        convertedValues[1] = TimeInterval.OnePerMinute55Secs;
                        break;
                    case TimeInterval.OnePerEvery10Seconds:
                        convertedValues[1] = TimeInterval.OnePerEvery30Seconds;
                        break;
                    case TimeInterval.OnePerEvery20Seconds:
                        convertedValues[1] = TimeInterval.OnePerEvery30Seconds;
                        break;
                    case TimeInterval.OnePerEvery40Seconds:
                        convertedValues[1] = TimeInterval.OnePerEvery30Seconds;
                        break;
                    case TimeInterval.OnePerEvery25Seconds:
                        convertedValues[1] = TimeInterval.OnePerEvery30Seconds;
                        break;
                    case TimeInterval.OnePerEvery50Seconds:
                        convertedValues[1] = TimeInterval.OnePerEvery30Seconds;
                        break;
                    case TimeInterval.OnePerEvery1:
                        convertedValues[1] = TimeInterval.OnePerEvery30Seconds;
                        break;
                }
                // Slot 2 always mirrors slot 1. For example, OnePerMinute40Secs yields {
                // OnePerMinute40Secs, OnePerMinute10Secs, OnePerMinute10Secs }.
                convertedValues[2] = convertedValues[1];
                return convertedValues;
            }
            throw new System.NotSupportedException("Value is not a TimeInterval.");
        }
    }
}
