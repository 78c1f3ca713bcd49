namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Switches sound on or off for the rate of this source; the setting is saved through
    /// IPersistent.
    /// </summary>
    public interface ISourceRateSound : IPersistent
    {
        /// <summary>
        /// Gibt das CASSY zurück, zu dem dieses CASSYOutput gehört.
        /// </summary>
        CASSY CASSY { get; }

        bool SourceRateSound { get; set; }
    }
}
