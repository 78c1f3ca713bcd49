namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// How far a scan may go in converting what it finds: not at all, case by case around a prompt,
    /// or everything.
    /// </summary>
    public enum ScanMode
    {
        ScanOnly,
        ConvertPossible,
        ConvertPossibleBeforeQuestion,
        ConvertPossibleAfterQuestion,
        ConvertAll
    }
}
