/*
 * Turns a handler call into a bubbling EditorClicked routed event, so ancestor elements can react
 * to it.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace DravoTec.Controls.ControlPanel.Networks;

public partial class LocalAreaNetworkBox : UserControl
{
    public LocalAreaNetworkBox()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Bubble routing sends the event upward from this control through its ancestors.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> EditorClickedEvent =
        RoutedEvent.Register<LocalAreaNetworkBox, RoutedEventArgs>(nameof(EditorClickedEvent),
            RoutingStrategies.Bubble);

    public event EventHandler<RoutedEventArgs> EditorClicked
    {
        add => AddHandler(EditorClickedEvent, value);
        remove => RemoveHandler(EditorClickedEvent, value);
    }

    private void EmitEditorClicked(object sender, RoutedEventArgs e)
    {
        // The incoming sender and arguments are discarded, and new arguments are raised from this
        // control.
        RaiseEvent(new RoutedEventArgs(EditorClickedEvent));
    }
}
