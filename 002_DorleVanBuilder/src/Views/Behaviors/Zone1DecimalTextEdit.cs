/*
 * Attached Path property that, when set on a TextBox, rebinds its Text to that path on the data
 * context; any other element is ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorleVan.Builder.Views.Behaviors
{
    /// <summary>
    /// Binds a Zone 1 decimal cell's editor (the TextBox of an EditingElementStyle) to the row's
    /// property by path, through DecimalTextEditConverter.
    /// </summary>
    public static class Zone1DecimalTextEdit
    {
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.RegisterAttached("Path", typeof(string), typeof(Zone1DecimalTextEdit),
                new PropertyMetadata(null, OnPathChanged));

        public static void SetPath(DependencyObject o, string v) => o.SetValue(PathProperty, v);
        public static string GetPath(DependencyObject o) => (string)o.GetValue(PathProperty);

        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is not TextBox tb)
                return;
            // A null or empty path removes the binding instead of binding to the whole data
            // context.
            if (e.NewValue is not string path || path.Length == 0)
            {
                BindingOperations.ClearBinding(tb, TextBox.TextProperty);
                return;
            }
            // PropertyChanged pushes each keystroke through the converter to the source instead of
            // waiting for focus loss; each path change builds a new binding with its own
            // converter.
            BindingOperations.SetBinding(tb, TextBox.TextProperty,
                new Binding(path)
                {
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Converter = new Converters.DecimalTextEditConverter(),
                });
        }
    }
}
