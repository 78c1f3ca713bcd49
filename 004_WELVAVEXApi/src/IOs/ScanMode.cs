namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// How far a scan may go in converting what it finds: not at all, case by case around a prompt,
    /// everything, or (once measuring has begun) only what is important.
    /// </summary>
    public enum ScanMode
    {
        ScanOnly,
        ConvertPossible,
        ConvertPossibleBeforeQuestion,
        ConvertPossibleAfterQuestion,
        ConvertAll,
        ConvertImportant
    }
}
