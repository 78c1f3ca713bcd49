namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// A parameterless delegate that returns a bool, so callers can pass in a check.
    /// </summary>
    public delegate bool Validator();
}
