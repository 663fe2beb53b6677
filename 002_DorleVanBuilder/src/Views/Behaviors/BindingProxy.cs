using System.Windows;

namespace DorleVan.Builder.Views.Behaviors;

/// <summary>
/// Freezable that carries a bound value (typically the DataContext) into places
/// outside the visual tree, such as context menus, when declared as a resource.
/// </summary>
public sealed class BindingProxy : Freezable
{
    /// <summary>
    /// Being a Freezable declared as a resource, it takes on the inheritance context of the owning
    /// element, so bindings on Data resolve there.
    /// </summary>
    protected override Freezable CreateInstanceCore()
        => new BindingProxy();

    public object Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(nameof(Data), typeof(object),
            typeof(BindingProxy), new PropertyMetadata(null));
}
