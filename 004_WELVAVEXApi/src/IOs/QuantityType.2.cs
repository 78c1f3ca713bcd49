namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Says whether a quantity is measured or is an output.
    /// </summary>
    public enum QuantityType
    {
        Input,
        Output
    }
}
