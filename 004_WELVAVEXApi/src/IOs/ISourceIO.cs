namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// An internal interface with a read-only SourceAB and a settable source CASSYIO.
    /// </summary>
    interface ISourceIO
    {
        int SourceAB { get; }
        CASSYIO SourceIO { get; set; }
    }
}
