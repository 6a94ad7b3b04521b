using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure;

/// <summary>
/// One panel request: route, action and the form fields sent with it.
/// </summary>
internal sealed record AaPanelCall(
    string Route,
    string Action,
    IReadOnlyList<KeyValuePair<string, string>> Arguments)
{
    /// <summary>The route and the action, for a log line and a diagnostic.</summary>
    public string Name => Route + "/" + Action;
}
