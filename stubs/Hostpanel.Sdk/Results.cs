// Stands in for the host program's SDK, which can't be had: a value or the reason there is none.
namespace Hostpanel.Sdk.Plugins.Results;

public sealed record ValueResult<TValue, TReason>
{
    public bool IsOk { get; private init; }

    public TValue? Value { get; private init; }

    public TReason? Reason { get; private init; }

    public static ValueResult<TValue, TReason> Ok(TValue value) => new() { IsOk = true, Value = value };

    public static ValueResult<TValue, TReason> Refused(TReason reason) => new() { Reason = reason };
}
