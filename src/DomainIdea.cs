/*
 * A single proposed domain name, with the keyword, searches, competition and score behind it, plus
 * its type, registry status and reason.
 */
namespace CyroRen;

public sealed class DomainIdea
{
    public string Domain { get; set; } = "";
    public string Keyword { get; set; } = "";
    public int Searches { get; set; }
    public string Competition { get; set; } = "";
    public int Score { get; set; }
    public string Type { get; set; } = "";
    public string RegistryStatus { get; set; } = "";
    public string Reason { get; set; } = "";
}
