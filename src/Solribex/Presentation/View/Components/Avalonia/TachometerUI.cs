using System.Globalization;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace Solribex.Presentation.View.Components.Avalonia;

/// <summary>
/// Dial that shows <see cref="Percentage"/> as a needle on an arc from <see cref="MinAngle"/> to
/// <see cref="MaxAngle"/>; the parts of the arc below <see cref="MinLimit"/> and above
/// <see cref="MaxLimit"/> are drawn in red. Angles are in degrees, clockwise from straight down.
/// </summary>
public class TachometerUI : TemplatedControl
{
    /// <summary>
    /// Angle of 0 %.
    /// </summary>
    public static readonly StyledProperty<double> MinAngleProperty =
        AvaloniaProperty.Register<TachometerUI, double>(nameof(MinAngle));

    /// <summary>
    /// Angle of 100 %.
    /// </summary>
    public static readonly StyledProperty<double> MaxAngleProperty =
        AvaloniaProperty.Register<TachometerUI, double>(nameof(MaxAngle));

    /// <summary>
    /// Shown value, 0–100; values outside are clamped.
    /// </summary>
    public static readonly StyledProperty<double> PercentageProperty =
        AvaloniaProperty.Register<TachometerUI, double>(nameof(Percentage));

    /// <summary>
    /// Percentage below which the arc is red.
    /// </summary>
    public static readonly StyledProperty<double> MinLimitProperty =
        AvaloniaProperty.Register<TachometerUI, double>(nameof(MinLimit));

    /// <summary>
    /// Percentage above which the arc is red.
    /// </summary>
    public static readonly StyledProperty<double> MaxLimitProperty =
        AvaloniaProperty.Register<TachometerUI, double>(nameof(MaxLimit));

    static TachometerUI()
    {
        AffectsRender<TachometerUI>(BackgroundProperty, MinAngleProperty, MaxAngleProperty,
            PercentageProperty, MinLimitProperty, MaxLimitProperty);
    }

    public double MinAngle
    {
        get => GetValue(MinAngleProperty);
        set => SetValue(MinAngleProperty, value);
    }

    public double MaxAngle
    {
        get => GetValue(MaxAngleProperty);
        set => SetValue(MaxAngleProperty, value);
    }

    public double Percentage
    {
        get => GetValue(PercentageProperty);
        set => SetValue(PercentageProperty, value);
    }

    public double MinLimit
    {
        get => GetValue(MinLimitProperty);
        set => SetValue(MinLimitProperty, value);
    }

    public double MaxLimit
    {
        get => GetValue(MaxLimitProperty);
        set => SetValue(MaxLimitProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        var size = Bounds.Size;
        if (Background is { } background)
            context.FillRectangle(background, new Rect(size));

        var centre = new Point(size.Width / 2, size.Height / 2);
        var radius = Math.Min(size.Width, size.Height) / 2 - 10;
        if (radius <= 0)
            return;

        // Point at the given percentage of the dial, `inset` pixels inside the arc.
        Point At(double percent, double inset = 0)
        {
            var a = (MinAngle + percent / 100 * (MaxAngle - MinAngle)) * Math.PI / 180;
            return centre + new Point(-Math.Sin(a), Math.Cos(a)) * (radius - inset);
        }

        void Arc(double from, double to, IBrush brush)
        {
            if (to <= from)
                return;
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                ctx.BeginFigure(At(from), false);
                ctx.ArcTo(At(to), new Size(radius, radius), 0,
                    Math.Abs(MaxAngle - MinAngle) * (to - from) / 100 > 180,
                    MaxAngle >= MinAngle ? SweepDirection.Clockwise : SweepDirection.CounterClockwise);
                ctx.EndFigure(false);
            }
            context.DrawGeometry(null, new Pen(brush, 6), geometry);
        }

        var low = Math.Clamp(MinLimit, 0, 100);
        var high = Math.Clamp(MaxLimit, low, 100);
        Arc(0, low, Brushes.Red);
        Arc(low, high, Brushes.White);
        Arc(high, 100, Brushes.Red);

        var percentage = Math.Clamp(Percentage, 0, 100);
        context.DrawLine(new Pen(Brushes.Orange, 4, lineCap: PenLineCap.Round), centre, At(percentage, 15));
        context.DrawEllipse(Brushes.Orange, null, centre, 6, 6);

        var text = new FormattedText($"{percentage:0}%", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            Typeface.Default, 24, Brushes.White);
        context.DrawText(text, new Point(centre.X - text.Width / 2, centre.Y + radius / 3));
    }
}
