/*
 * Four directions in which an expander button bar can open.
 */
namespace Solribex.Presentation.View.DorraVel.Views;

public enum ExpanderButtonBarExpandDirection
{
    ToLeft,
    ToRight,
    ToTop,
    ToBottom,
}
