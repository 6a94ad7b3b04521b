using Hostpanel.Sdk.Plugins.Enums;

using System;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
///     What an operation against the panel came to. <see cref="AaPanelOutcome.Refused" /> is
///     not an error: it is the panel's answer to a request it understood and declined, and it
///     is kept apart from a fault so a caller can tell the two at the point of the call.
/// </summary>
internal sealed class AaPanelResult
{
    private readonly PanelRefusalReason? _refusal;

    private AaPanelResult(AaPanelOutcome outcome, PanelRefusalReason? refusal)
    {
        Outcome = outcome;
        _refusal = refusal;
    }

    public AaPanelOutcome Outcome { get; }

    /// <summary>
    ///     The reason the panel gave. Meaningful only when <see cref="Outcome" /> is
    ///     <see cref="AaPanelOutcome.Refused" />; asking for it otherwise throws.
    /// </summary>
    public PanelRefusalReason Refusal =>
        _refusal ?? throw new InvalidOperationException(
            "An answer that is not refused has no reason.");

    public static AaPanelResult Accept() => new(AaPanelOutcome.Accepted, null);

    public static AaPanelResult Refuse(PanelRefusalReason reason) => new(AaPanelOutcome.Refused, reason);
}

internal sealed class AaPanelResult<T>
    where T : class
{
    private readonly PanelRefusalReason? _refusal;
    private readonly T? _value;

    private AaPanelResult(AaPanelOutcome outcome, T? value, PanelRefusalReason? refusal)
    {
        Outcome = outcome;
        _value = value;
        _refusal = refusal;
    }

    public AaPanelOutcome Outcome { get; }

    /// <summary>
    ///     The reason the panel gave. Meaningful only when <see cref="Outcome" /> is
    ///     <see cref="AaPanelOutcome.Refused" />; asking for it otherwise throws.
    /// </summary>
    public PanelRefusalReason Refusal =>
        _refusal ?? throw new InvalidOperationException(
            "An answer that is not refused has no reason.");

    public T Value =>
        _value ?? throw new InvalidOperationException(
            "An answer that is not accepted has no value.");

    public static AaPanelResult<T> Ok(T value) => new(AaPanelOutcome.Accepted, value, null);

    public static AaPanelResult<T> Refuse(PanelRefusalReason reason) =>
        new(AaPanelOutcome.Refused, null, reason);
}
