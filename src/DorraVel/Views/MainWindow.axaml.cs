/*
 * Window whose constructor only loads its layout from the paired markup.
 */
using Avalonia.Controls;
using Solribex.Presentation.View.DorraVel.Views;

namespace DorraVel.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
