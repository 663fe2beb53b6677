using System;
using System.Globalization;
using System.Windows.Data;

namespace DorleVan.Builder.Views.Converters
{
    /// <summary>
    /// Text of a Zone 1 decimal cell editor and the row's number. Every keystroke goes back through
    /// ConvertBack, and the binding then reads the value again through Convert: while the text last
    /// typed still reads as that value ("1.", "1.50", "-0"), it is given back unchanged so the caret
    /// and the typing are not disturbed. Text that is no number yet (empty, "-", ".") leaves the row
    /// as it is. One instance serves one binding, since it keeps that binding's last text.
    /// </summary>
    public sealed class DecimalTextEditConverter : IValueConverter
    {
        private string? _typedText;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The decimal separator is the current culture's, as in Zone1NumericInput's mask.
            if (_typedText is not null && TryRead(_typedText, out var typed) && value is IConvertible
                && typed == System.Convert.ToDouble(value, CultureInfo.CurrentCulture))
                return _typedText;

            _typedText = null;
            return value is IFormattable number ? number.ToString(null, CultureInfo.CurrentCulture) : value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            _typedText = value as string ?? string.Empty;
            if (!TryRead(_typedText, out var number))
                return Binding.DoNothing;

            return System.Convert.ChangeType(number, Nullable.GetUnderlyingType(targetType) ?? targetType, CultureInfo.CurrentCulture);
        }

        private static bool TryRead(string text, out double number) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number);
    }
}
