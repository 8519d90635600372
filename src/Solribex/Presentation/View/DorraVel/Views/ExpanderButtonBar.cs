/*
 * Declares an Avalonia items control with styled properties for expansion, expand direction, icon
 * content and template, icon alignment, margin and brushes, and an open length. The class itself
 * reads none of these properties, so their effect comes from whatever template or style is applied
 * to it. Styled properties support styling and binding, and each CLR property just wraps GetValue
 * and SetValue.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

namespace Solribex.Presentation.View.DorraVel.Views;

public class ExpanderButtonBar : ItemsControl
{
    /// <summary>
    /// Defaults to false, so the bar starts collapsed.
    /// </summary>
    public static readonly StyledProperty<bool> IsExpandedProperty =
        AvaloniaProperty.Register<ExpanderButtonBar, bool>(nameof(IsExpanded));
    
    /// <summary>
    /// The only property with an explicit default, ToRight.
    /// </summary>
    public static readonly StyledProperty<ExpanderButtonBarExpandDirection> ExpandDirectionProperty =
        AvaloniaProperty.Register<ExpanderButtonBar, ExpanderButtonBarExpandDirection>(nameof(ExpandDirection), ExpanderButtonBarExpandDirection.ToRight);

    /// <summary>
    /// Can hold any content, which IconTemplate can present.
    /// </summary>
    public static readonly StyledProperty<object?> IconProperty =
        AvaloniaProperty.Register<ExpanderButtonBar, object?>(nameof(Icon));

    public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty =
        AvaloniaProperty.Register<ExpanderButtonBar, IDataTemplate?>(nameof(IconTemplate));

    /// <summary>
    /// The alignment properties take their enums' default values unless set.
    /// </summary>
    public static readonly StyledProperty<HorizontalAlignment> HorizontalIconAlignmentProperty =
        AvaloniaProperty.Register<ExpanderButtonBar, HorizontalAlignment>(nameof(HorizontalIconAlignment));

    public static readonly StyledProperty<VerticalAlignment> VerticalIconAlignmentProperty =
        AvaloniaProperty.Register<ExpanderButtonBar, VerticalAlignment>(nameof(VerticalIconAlignment));

    /// <summary>
    /// Defaults to a zero Thickness.
    /// </summary>
    public static readonly StyledProperty<Thickness> IconMarginProperty =
        AvaloniaProperty.Register<ExpanderButtonBar, Thickness>(nameof(IconMargin));

    /// <summary>
    /// Both brushes default to null.
    /// </summary>
    public static readonly StyledProperty<IBrush?> IconForegroundProperty =
        AvaloniaProperty.Register<ExpanderButtonBar, IBrush?>(nameof(IconForeground));

    public static readonly StyledProperty<IBrush?> IconBackgroundProperty =
        AvaloniaProperty.Register<ExpanderButtonBar, IBrush?>(nameof(IconBackground));

    /// <summary>
    /// Defaults to 0.0.
    /// </summary>
    public static readonly StyledProperty<double> OpenLengthProperty =
        AvaloniaProperty.Register<ExpanderButtonBar, double>(nameof(OpenLength));

    static ExpanderButtonBar()
    {
        // The bar does not take keyboard focus by default, although the items inside it still can.
        FocusableProperty.OverrideDefaultValue<ExpanderButtonBar>(false);
    }

    public bool IsExpanded
    {
        get => GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }
    
    public ExpanderButtonBarExpandDirection ExpandDirection
    {
        get => GetValue(ExpandDirectionProperty);
        set => SetValue(ExpandDirectionProperty, value);
    }

    public object? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public IDataTemplate? IconTemplate
    {
        get => GetValue(IconTemplateProperty);
        set => SetValue(IconTemplateProperty, value);
    }

    public HorizontalAlignment HorizontalIconAlignment
    {
        get => GetValue(HorizontalIconAlignmentProperty);
        set => SetValue(HorizontalIconAlignmentProperty, value);
    }

    public VerticalAlignment VerticalIconAlignment
    {
        get => GetValue(VerticalIconAlignmentProperty);
        set => SetValue(VerticalIconAlignmentProperty, value);
    }

    public Thickness IconMargin
    {
        get => GetValue(IconMarginProperty);
        set => SetValue(IconMarginProperty, value);
    }

    public IBrush? IconForeground
    {
        get => GetValue(IconForegroundProperty);
        set => SetValue(IconForegroundProperty, value);
    }

    public IBrush? IconBackground
    {
        get => GetValue(IconBackgroundProperty);
        set => SetValue(IconBackgroundProperty, value);
    }

    public double OpenLength
    {
        get => GetValue(OpenLengthProperty);
        set => SetValue(OpenLengthProperty, value);
    }
}
