using System.ComponentModel;
using Solribex.Presentation.View.Components.Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace DorraVel.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();
        map3d.PropertyChanged += Map3d_PropertyChanged;
    }

    /// <summary>
    /// Runs on every property change of map3d, not just FPS, so the text is rebuilt each time; "n2"
    /// gives two decimals, e.g. 59.8765 becomes "59.88".
    /// </summary>
    private void Map3d_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        string stats = "";
        stats += "FPS: " + map3d.FPS.ToString("n2") + "\n";

        fps.Text = stats;
    }

    /// <summary>
    /// Wired to the View button; the two below handle "+" and "-". They do nothing until the GL view
    /// has initialised its camera controller.
    /// </summary>
    private void Button_Click(object? sender, RoutedEventArgs e)
    {
        map3d.CameraController?.ChangeView();
    }

    private void Button_Click_1(object? sender, RoutedEventArgs e)
    {
        map3d.CameraController?.ZoomIn();
    }
    private void Button_Click_2(object? sender, RoutedEventArgs e)
    {
        map3d.CameraController?.ZoomOut();
    }
}
