/*
 * Builds and shows a modal window with a prompt, one text box and two buttons, and returns what
 * the user typed. The colours come from application resources, and the chosen text is captured in
 * a local variable by the button and key handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JalleLor;

/// <summary>Einfacher Texteingabe-Dialog (für Netzwerk-Stream-URL).</summary>
public static class InputDialog
{
    /// <summary>
    /// Returns the box text when the user confirms with the button or Enter, even if it is empty.
    /// It returns null on the cancel button, Escape, or closing the window.
    /// </summary>
    public static string? Ask(Window owner, string title, string prompt)
    {
        // Each FindResource call throws if the application does not define the named brush.
        var win = new Window
        {
            Title = title,
            Width = 520,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = owner,
            Background = (Brush)Application.Current.FindResource("BgDark"),
            Foreground = (Brush)Application.Current.FindResource("TextLight"),
            ResizeMode = ResizeMode.NoResize,
            WindowStyle = WindowStyle.ToolWindow
        };

        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(new TextBlock
        {
            Text = prompt,
            Foreground = (Brush)Application.Current.FindResource("TextLight"),
            Margin = new Thickness(0, 0, 0, 8)
        });
        var box = new TextBox
        {
            Background = (Brush)Application.Current.FindResource("BgPanel"),
            Foreground = (Brush)Application.Current.FindResource("TextLight"),
            BorderBrush = (Brush)Application.Current.FindResource("Accent"),
            CaretBrush = (Brush)Application.Current.FindResource("TextLight"),
            Padding = new Thickness(6),
            FontSize = 14
        };
        panel.Children.Add(box);

        string? result = null;
        var buttons = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 14, 0, 0)
        };
        var ok = new Button { Content = "Öffnen", Width = 90, Margin = new Thickness(0, 0, 8, 0), Padding = new Thickness(6) };
        // Setting DialogResult closes a window shown with ShowDialog, so the text is stored first
        // and ShowDialog then returns true.
        ok.Click += (_, _) => { result = box.Text; win.DialogResult = true; };
        var cancel = new Button { Content = "Abbrechen", Width = 90, Padding = new Thickness(6) };
        cancel.Click += (_, _) => { win.DialogResult = false; };
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);
        panel.Children.Add(buttons);
        win.Content = panel;

        box.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { result = box.Text; win.DialogResult = true; }
            else if (e.Key == Key.Escape) { win.DialogResult = false; }
        };

        // Focusing after Loaded lets the user type at once without clicking into the box.
        win.Loaded += (_, _) => box.Focus();

        return win.ShowDialog() == true ? result : null;
    }
}
