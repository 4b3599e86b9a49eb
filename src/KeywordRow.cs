namespace CyroRen;

public sealed class KeywordRow
{
    public string Keyword { get; set; } = "";
    public int MonthlySearches { get; set; }
    public string Competition { get; set; } = "";
    /// <summary>
    /// False when the study gave no volume for the row.
    /// </summary>
    public bool HasSearchVolume { get; set; }
}
