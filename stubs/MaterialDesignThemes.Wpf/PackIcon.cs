// Stand-in for MaterialDesignThemes.Wpf, which no reachable registry serves. It holds only what
// the editor window uses: the XAML namespace, a PackIcon whose Kind takes the names the editor
// gives, and the MaterialDesignFlatButton style in Themes/MaterialDesignTheme.Defaults.xaml.
// The icon art is not here, so every PackIcon is drawn blank (a placeholder of icon size).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        WindowMinimize,
        WindowMaximize,
        Close,
        FilePlus,
        RenameBox,
        ContentSave,
        ContentCopy,
        FormatAlignLeft,
        FormatAlignCenter,
        FormatAlignRight,
        FormatAlignJustify,
        Magnify,
        FindReplace,
        TimerCogOutline,
        InformationOutline,
        Cog
    }

    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon));

        public PackIcon()
        {
            Width = 16;
            Height = 16;
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
