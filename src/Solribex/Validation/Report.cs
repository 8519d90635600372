using System.Diagnostics.CodeAnalysis;

namespace Solribex.Validation;

/// <summary>
/// Guards for state that must be set up before use.
/// </summary>
public static class Report
{
    /// <summary>
    /// Throws with the message when value is null; a lone message is itself the value checked.
    /// </summary>
    public static void IfNull([NotNull] object? value, string? message = null)
    {
        if (value == null)
            throw new InvalidOperationException(message);
    }
}
