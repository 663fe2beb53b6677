using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorleVan;

/// <summary>
/// The add-in's colour themes. ApplyTheme puts the theme's brushes (and the check box style)
/// into an element's resources under every key the windows and panels look them up by, and
/// gives a window the theme's background and text colour.
/// </summary>
public static class ThemeManager
{
    private const string MarkerKey = "DorleVan.Theme";

    /// <summary>The theme the settings hold.</summary>
    public static AppTheme CurrentTheme => AppSettings.UiTheme;

    private enum Role { Background, Text, MutedText, Border, Success, Error, Notice, Warning }

    /// <summary>The resource keys of each colour role, as the add-in's views name them.</summary>
    private static readonly Dictionary<Role, string[]> Keys = new Dictionary<Role, string[]>
    {
        [Role.Background] = new[] { "ThemeBackground" },
        [Role.Text] = new[] { DorleVanTheme.TextPrimaryKey, "PrimaryTextBrush", "Tool.TextBrush", "Brush.Page.Text", "ThemeText" },
        [Role.MutedText] = new[] { "ThemeFgSecondary", "AiMutedTextBrush" },
        [Role.Border] = new[] { DorleVanTheme.BorderLightKey, "BorderSoftBrush" },
        [Role.Success] = new[] { DorleVanTheme.BuilderAccentKey, "AiSuccessBrush", "CsiOkBrush", "SapConnectedBrush" },
        [Role.Error] = new[] { DorleVanTheme.AccentRedKey, "CsiErrBrush", "SapDisconnectedBrush" },
        [Role.Notice] = new[] { DorleVanTheme.AccentBlueKey, "SapNoticeBrush" },
        [Role.Warning] = new[] { DorleVanTheme.AccentOrangeKey },
    };

    private static readonly string[] CheckBoxStyleKeys = { "Tool.FlatCheckBoxStyle", "ModernCheckBoxStyle", "DorleVanCheckBox" };

    private static Dictionary<Role, Color> Palette(AppTheme theme)
    {
        var dark = new Dictionary<Role, Color>
        {
            [Role.Background] = Color.FromRgb(0x1E, 0x1E, 0x1E),
            [Role.Text] = Color.FromRgb(0xE6, 0xEC, 0xF5),
            [Role.MutedText] = Color.FromRgb(0xA0, 0xA8, 0xB4),
            [Role.Border] = Color.FromRgb(0x3C, 0x40, 0x48),
            [Role.Success] = Color.FromRgb(0x66, 0xBB, 0x6A),
            [Role.Error] = Color.FromRgb(0xEF, 0x53, 0x50),
            [Role.Notice] = Color.FromRgb(0x64, 0xB5, 0xF6),
            [Role.Warning] = Color.FromRgb(0xFF, 0xA7, 0x26),
        };
        switch (theme)
        {
            case AppTheme.Dark:
                return dark;
            case AppTheme.DarkGray:
                dark[Role.Background] = Color.FromRgb(0x2D, 0x2F, 0x33);
                dark[Role.Border] = Color.FromRgb(0x4A, 0x4D, 0x52);
                return dark;
            default:
                return new Dictionary<Role, Color>
                {
                    [Role.Background] = Colors.White,
                    [Role.Text] = Color.FromRgb(0x1E, 0x1E, 0x1E),
                    [Role.MutedText] = Color.FromRgb(0x5F, 0x63, 0x68),
                    [Role.Border] = Color.FromRgb(0xD0, 0xD4, 0xDA),
                    [Role.Success] = Color.FromRgb(0x2E, 0x7D, 0x32),
                    [Role.Error] = Color.FromRgb(0xC6, 0x28, 0x28),
                    [Role.Notice] = Color.FromRgb(0x19, 0x76, 0xD2),
                    [Role.Warning] = Color.FromRgb(0xE6, 0x7E, 0x22),
                };
        }
    }

    /// <summary>Replaces the theme an earlier call put on the element.</summary>
    public static void ApplyTheme(FrameworkElement element, AppTheme theme)
    {
        var dictionary = new ResourceDictionary { [MarkerKey] = theme };
        foreach (var role in Palette(theme))
        {
            var brush = new SolidColorBrush(role.Value);
            brush.Freeze();
            foreach (string key in Keys[role.Key])
                dictionary[key] = brush;
        }

        var checkBoxStyle = new Style(typeof(CheckBox));
        checkBoxStyle.Setters.Add(new Setter(Control.ForegroundProperty, dictionary[DorleVanTheme.TextPrimaryKey]));
        foreach (string key in CheckBoxStyleKeys)
            dictionary[key] = checkBoxStyle;

        var merged = element.Resources.MergedDictionaries;
        for (int i = merged.Count - 1; i >= 0; i--)
        {
            if (merged[i].Contains(MarkerKey))
                merged.RemoveAt(i);
        }
        merged.Add(dictionary);

        if (element is Control control)
        {
            control.SetResourceReference(Control.BackgroundProperty, "ThemeBackground");
            control.SetResourceReference(Control.ForegroundProperty, DorleVanTheme.TextPrimaryKey);
        }
    }
}

/// <summary>The resource keys of the theme's accent and text brushes.</summary>
public static class DorleVanTheme
{
    public const string TextPrimaryKey = "TextPrimary";
    public const string BorderLightKey = "BorderLight";
    public const string AccentBlueKey = "AccentBlue";
    public const string AccentOrangeKey = "AccentOrange";
    public const string AccentRedKey = "AccentRed";
    public const string BuilderAccentKey = "BuilderAccent";
}

/// <summary>A window that takes the add-in's theme.</summary>
public interface IThemeable
{
}
