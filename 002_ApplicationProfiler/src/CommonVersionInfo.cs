/// <summary>
/// These are compile-time constants, so their values are inlined into any code that reads them.
/// </summary>
internal static class CommonVersionInfo
{
    internal const int MarketVersion = 2609;
    internal const int CopyrightYear = 2026;
}
