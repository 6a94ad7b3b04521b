// Stands in for the host program's SDK, which can't be had: the base class the host's provisioning plug-ins derive from.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>What every provisioning plug-in is given by the host: its id, its settings and its logger.</summary>
public abstract class ProvisioningProviderBase
{
    protected ProvisioningProviderBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        Logger = logger;
    }

    protected ILogger Logger { get; }
}
