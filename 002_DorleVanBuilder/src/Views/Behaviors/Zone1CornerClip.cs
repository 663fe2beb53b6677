/*
 * Clips a FrameworkElement to a rounded rectangle that follows the element's size, driven by an
 * attached Radius. A positive radius subscribes to SizeChanged and applies the clip right away.
 * Zero or a negative radius removes both the clip and the subscription.
 */
using System.Windows;
using System.Windows.Media;

namespace DorleVan.Builder.Views.Behaviors;

public static class Zone1CornerClip
{
    public static readonly DependencyProperty RadiusProperty =
        DependencyProperty.RegisterAttached(
            "Radius",
            typeof(double),
            typeof(Zone1CornerClip),
            new PropertyMetadata(0.0, OnRadiusChanged));

    public static void SetRadius(DependencyObject o, double v) => o.SetValue(RadiusProperty, v);
    public static double GetRadius(DependencyObject o) => (double)o.GetValue(RadiusProperty);

    private static void OnRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        if (o is not FrameworkElement fe)
        {
            return;
        }

        // The handler is removed before anything else, so repeated radius changes never stack more
        // than one SizeChanged subscription.
        fe.SizeChanged -= OnSizeChanged;

        if ((double)e.NewValue <= 0)
        {
            fe.Clip = null;
            return;
        }

        fe.SizeChanged += OnSizeChanged;
        Apply(fe);
    }

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        Apply((FrameworkElement)sender);
    }

    private static void Apply(FrameworkElement fe)
    {
        double r = GetRadius(fe);
        // Before the first layout, ActualWidth and ActualHeight are 0, so the clip stays null
        // until SizeChanged reapplies it with real dimensions.
        if (r <= 0 || fe.ActualWidth <= 0 || fe.ActualHeight <= 0)
        {
            fe.Clip = null;
            return;
        }

        fe.Clip = new RectangleGeometry(
            new Rect(0, 0, fe.ActualWidth, fe.ActualHeight),
            r,
            r);
    }
}
