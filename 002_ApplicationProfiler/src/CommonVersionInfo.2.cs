using System;

/// <summary>
/// Provides current build version.
/// </summary>
static class CommonVersionInfo
{
    /// <summary>Market version field</summary>
    internal const int MarketVersion = 2412;

    /// <summary>Copyright year</summary>
    internal const Int32 CopyrightYear = 2024;
}
