// Stand-in for HandyControl (not served here): its MessageBox, shown as WPF's own message box.
using System.Windows;

namespace HandyControl.Controls;

/// <summary>
/// Message box with a caption, buttons and an icon.
/// </summary>
public static class MessageBox
{
    public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        => System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
}
