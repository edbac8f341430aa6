/// <summary>
/// Outcome of a table or meta load.
/// </summary>
public enum TableResult
{
    SuccessLocal,
    SuccessRemote,
    AlreadyLoaded,
    NetworkError,
    ParseError,
    DocListNull,
    InvalidDocId,
}
