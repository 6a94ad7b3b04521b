using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure.Dtos;

/// <summary>
/// One answer the panel made to one signed call, before anyone says what it means. The body is kept as it
/// came; which reading a body gets is <see cref="Infrastructure.AaPanelReplyReader"/>'s business and stops there.
/// </summary>
internal sealed record AaPanelReply(int HttpStatus, JsonElement Root);
