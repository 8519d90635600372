using System.Globalization;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace Solribex.Presentation.View.Components.Avalonia;

/// <summary>
/// Row of lamps showing the distance to the guidance line: the green centre lamp is lit when on
/// line, otherwise side lamps light towards the side of <see cref="Distance"/>'s sign (positive to
/// the right), one more per <see cref="Step"/>. The line number and distance are written below.
/// </summary>
public class LightbarUI : TemplatedControl
{
    private const int SideLamps = 7;
    private const double Step = 0.1;

    /// <summary>
    /// Signed distance to the line; positive lights the right-hand lamps.
    /// </summary>
    public static readonly StyledProperty<double> DistanceProperty =
        AvaloniaProperty.Register<LightbarUI, double>(nameof(Distance));

    /// <summary>
    /// Number of the current guidance line.
    /// </summary>
    public static readonly StyledProperty<int> LineProperty =
        AvaloniaProperty.Register<LightbarUI, int>(nameof(Line));

    static LightbarUI()
    {
        AffectsRender<LightbarUI>(BackgroundProperty, DistanceProperty, LineProperty);
    }

    public double Distance
    {
        get => GetValue(DistanceProperty);
        set => SetValue(DistanceProperty, value);
    }

    public int Line
    {
        get => GetValue(LineProperty);
        set => SetValue(LineProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        var size = Bounds.Size;
        if (Background is { } background)
            context.FillRectangle(background, new Rect(size));

        var pitch = size.Width / (2 * SideLamps + 1);
        var radius = Math.Max(0, Math.Min(pitch, size.Height * 0.6) / 2 - 2);
        var lit = (int)Math.Min(SideLamps, Math.Round(Math.Abs(Distance) / Step, MidpointRounding.AwayFromZero));
        for (var i = -SideLamps; i <= SideLamps; i++)
        {
            var brush = i == 0 ? (Math.Abs(Distance) < Step / 2 ? Brushes.LimeGreen : Brushes.DimGray)
                : Math.Sign(i) == Math.Sign(Distance) && Math.Abs(i) <= lit ? (Math.Abs(i) > 4 ? Brushes.Red : Brushes.Orange)
                : Brushes.DimGray;
            context.DrawEllipse(brush, null, new Point(size.Width / 2 + i * pitch, radius + 4), radius, radius);
        }

        var text = new FormattedText($"Line {Line}   {Distance:0.00} m", CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight, Typeface.Default, 18, Brushes.White);
        context.DrawText(text, new Point((size.Width - text.Width) / 2, 2 * radius + 8));
    }
}
