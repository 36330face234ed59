namespace PsrApi.Data.Enums
{
    public enum PsrEntityClass
    {
    }

    /// <summary>
    /// Fields of a multi-factor authentication option; the zero value is never sent to the server.
    /// </summary>
    public enum PsrMultiFactorField
    {
        None = 0,
        NewPinRequired,
        NextOneTimeToken
    }

    public enum PsrMultiFactorAuthType
    {
    }

    /// <summary>
    /// Kind of change a realtime event reports; type codes the client does not know map to Unknown.
    /// </summary>
    public enum PsrRealtimeEventType
    {
        Unknown = -1,
        Created = 0,
        Updated = 1,
        Deleted = 2
    }
}
