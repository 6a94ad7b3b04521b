using System;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain.Exceptions;

/// <summary>
///     A failure talking to the panel, carrying its <see cref="AaPanelFailureKind" />. A
///     refusal is not one of these; it arrives through <see cref="AaPanelResult" /> instead.
/// </summary>
internal sealed class AaPanelApiException : Exception
{
    public AaPanelFailureKind Kind { get; }
}
