using System;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain.Exceptions;

/// <summary>
///     A failure talking to the panel, carrying its <see cref="AaPanelFailureKind" />. A
///     refusal is not one of these; it arrives through <see cref="AaPanelResult" /> instead.
/// </summary>
internal sealed class AaPanelApiException(
    string action,
    AaPanelFailureKind kind,
    int? httpStatus = null,
    string? message = null)
    : Exception($"aaPanel {action} failed{(httpStatus is { } status ? $" (HTTP {status})" : string.Empty)}: {message ?? kind.ToString()}.")
{
    public AaPanelFailureKind Kind { get; } = kind;
}
