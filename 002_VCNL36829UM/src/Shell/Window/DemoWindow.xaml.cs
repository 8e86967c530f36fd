/*
 * Main demo window; closing it disposes a disposable view model and ends the application.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace VCNL36829UM.Shell.Window;

/// <summary>
/// DemoWindow.xaml 的交互逻辑
/// </summary>
public partial class DemoWindow : HandyControl.Controls.Window
{
    public DemoWindow()
    {
        InitializeComponent();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (DataContext is IDisposable disposable)
        {
            disposable.Dispose();
        }

        // Closing this window exits the whole application, not only the window.
        Application.Current.Shutdown();

        base.OnClosing(e);
    }
}
