/*
 * Applies numeric input masks to a TextBox through an attached Mode. For each way text can arrive,
 * a handler builds the text the box would hold after the edit and rejects the edit if
 * IsCandidateValid fails. Text can arrive as typed or IME text, as the space key, or as a paste.
 * Setting Mode back to None detaches every handler.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorleVan.Builder.Views.Behaviors;

/// <summary>
/// PositiveInteger allows digits only. DecimalNumber also allows one culture decimal separator.
/// SignedDecimal also allows a single leading minus.
/// </summary>
public enum NumericInputMode
{
    None,
    PositiveInteger,
    DecimalNumber,
    SignedDecimal
}

/// <summary>
/// Zone 1 explicit numeric masks. A live candidate is validated during typing,
/// paste and IME commits; the keyboard is never globally suppressed.
/// </summary>
public static class Zone1NumericInput
{
    public static readonly DependencyProperty ModeProperty = DependencyProperty.RegisterAttached(
        "Mode",
        typeof(NumericInputMode),
        typeof(Zone1NumericInput),
        new PropertyMetadata(NumericInputMode.None, OnModeChanged));

    public static void SetMode(DependencyObject o, NumericInputMode v) => o.SetValue(ModeProperty, v);
    public static NumericInputMode GetMode(DependencyObject o) => (NumericInputMode)o.GetValue(ModeProperty);

    private static void OnModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        if (o is not TextBox box)
        {
            return;
        }

        // All handlers are removed first, so switching from one non-None mode to another leaves
        // exactly one subscription of each kind.
        box.PreviewTextInput -= OnPreviewTextInput;
        box.PreviewKeyDown -= OnPreviewKeyDown;
        DataObject.RemovePastingHandler(box, OnPaste);
        if ((NumericInputMode)e.NewValue == NumericInputMode.None)
        {
            return;
        }

        box.PreviewTextInput += OnPreviewTextInput;
        box.PreviewKeyDown += OnPreviewKeyDown;
        DataObject.AddPastingHandler(box, OnPaste);
    }

    private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is not TextBox box)
        {
            return;
        }
        e.Handled = !IsResultValid(box, e.Text, GetMode(box));
    }

    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // A TextBox inserts a space without raising PreviewTextInput, so it is validated here.
        if (e.Key == Key.Space && sender is TextBox box)
        {
            e.Handled = !IsResultValid(box, " ", GetMode(box));
        }
    }

    private static void OnPaste(object sender, DataObjectPastingEventArgs e)
    {
        if (sender is not TextBox box)
        {
            // A paste onto anything other than a TextBox is cancelled outright.
            e.CancelCommand();
            return;
        }
        // Clipboard data without Unicode text counts as an empty insertion, so the result is the
        // current text with the selection removed.
        string text = e.DataObject.GetDataPresent(DataFormats.UnicodeText)
            ? e.DataObject.GetData(DataFormats.UnicodeText) as string ?? string.Empty
            : string.Empty;
        if (!IsResultValid(box, text, GetMode(box)))
        {
            e.CancelCommand();
        }
    }

    private static bool IsResultValid(TextBox box, string input, NumericInputMode mode)
    {
        // The candidate replaces the current selection with the input. For example, text "12.5"
        // with the caret at index 2 and no selection, plus input "3", gives "123.5".
        string candidate = box.Text
            .Remove(box.SelectionStart, box.SelectionLength)
            .Insert(box.SelectionStart, input);
        return IsCandidateValid(candidate, mode);
    }

    public static bool IsCandidateValid(string candidate, NumericInputMode mode)
    {
        // An empty field is accepted so the user can clear it. Partial entries also pass: "-" in
        // SignedDecimal reduces to an empty digit string, and All on an empty string is true.
        if (candidate.Length == 0)
        {
            return true;
        }

        // The separator comes from the current culture, for example "," instead of ".". Integer
        // mode rejects both the culture separator and a literal '.'.
        string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        bool allowsSign = mode == NumericInputMode.SignedDecimal;
        bool allowsDecimal = mode is NumericInputMode.DecimalNumber or NumericInputMode.SignedDecimal;
        string unsigned = candidate;
        if (allowsSign && unsigned.StartsWith('-'))
        {
            unsigned = unsigned[1..];
        }
        else if (unsigned.StartsWith('-'))
        {
            return false;
        }
        // A minus anywhere after the first character is rejected, for example "1-2".
        if (unsigned.Contains('-'))
        {
            return false;
        }
        if (allowsDecimal)
        {
            // The number of Split pieces minus one is the separator count. "1.2.3" gives 3 pieces,
            // so 2 separators, and is rejected.
            if (unsigned.Split(separator).Length - 1 > 1)
            {
                return false;
            }
            unsigned = unsigned.Replace(separator, string.Empty);
        }
        else if (unsigned.Contains(separator) || unsigned.Contains('.'))
        {
            return false;
        }
        // After the sign and separator are stripped, only digits may remain, so a space or a
        // letter fails. That is why the space key is checked too.
        return unsigned.All(char.IsDigit);
    }
}
