// Stand-in for the maker's UI library (Valmebex.UILibrary.Wpf): a WPF value converter between two known types.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Valmebex.UILibrary.Wpf
{
    /// <summary>
    /// A value converter from <typeparamref name="TSource"/> to <typeparamref name="TTarget"/> and back.
    /// </summary>
    public abstract class GenericValueConverter<TSource, TTarget> : IValueConverter
    {
        public abstract TTarget OnConvert(TSource value, Type targetType, object parameter, CultureInfo culture);

        public abstract TSource OnConvertBack(TTarget value, Type targetType, object parameter, CultureInfo culture);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return OnConvert((TSource)value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return OnConvertBack((TTarget)value, targetType, parameter, culture);
        }
    }
}
