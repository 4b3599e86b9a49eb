/*
 * DomainResult holds one domain lookup as plain strings. The Display properties map known Spanish
 * status, confidence and method values to keys passed to Localization.T, and show the raw value
 * when no key matches. The brush properties map status and confidence to hex colour strings for a
 * row background and badge colours. Every derived property is JsonIgnore, so only the settable
 * properties are serialized.
 */
using System.Text.Json.Serialization;

namespace CyroRen;

public sealed class DomainResult
{
    /// <summary>
    /// Matching is exact and case-sensitive; unlisted statuses appear unchanged.
    /// </summary>
    [JsonIgnore] public string StatusDisplay => Status switch
    {
        "Registrado" => Localization.T("code.status_reg"),
        "Posiblemente libre" => Localization.T("code.status_possible"),
        "DNS activo · registro pendiente" => Localization.T("code.status_dns"),
        "No verificado" => Localization.T("code.status_unknown"),
        "Sin RDAP público" => Localization.T("code.status_nordap"),
        ".es: verificar en Red.es" => Localization.T("code.status_es"),
        "Límite de consultas" => Localization.T("code.status_limit"),
        "Error de consulta" => Localization.T("code.status_failure"),
        "Sin respuesta" => Localization.T("code.status_timeout"),
        "WHOIS inaccesible" => Localization.T("code.status_whois"),
        "WHOIS sin confirmar" => Localization.T("code.status_whois_unknown"),
        "Respuesta inesperada" => Localization.T("code.status_unexpected"),
        _ => Status
    };

    [JsonIgnore] public string ConfidenceDisplay => Confidence switch
    {
        "Confirmado RDAP" => Localization.T("code.conf_rdap"),
        "RDAP 404, no definitivo" => Localization.T("code.conf_notfinal"),
        "Evidencia técnica, no registral" => Localization.T("code.conf_dns"),
        "Sin confirmar" => Localization.T("code.conf_unknown"),
        "WHOIS orientativo" => Localization.T("code.conf_whois"),
        _ => Confidence
    };

    [JsonIgnore] public string MethodDisplay => Method switch
    {
        "Registro oficial" => Localization.T("method.registry"),
        "RDAP oficial" => Localization.T("method.rdap"),
        "WHOIS 43 autorizado" => Localization.T("method.whois"),
        _ => Method
    };

    /// <summary>
    /// Checks run in order, so "Registrado" and the "Posiblemente" prefix take precedence over the
    /// .es highlight; e.g. "DNS activo · registro pendiente" on a .es domain gets the highlight
    /// only while HighlightEsHints is true.
    /// </summary>
    [JsonIgnore] public string RowBrush
    {
        get
        {
            if (Status == "Registrado") return "#F3FBF6";
            if (Status.StartsWith("Posiblemente", StringComparison.OrdinalIgnoreCase)) return "#FFF9ED";
            if (Status is "WHOIS inaccesible" or "Límite de consultas") return "#FDF1F1";
            if (Domain.EndsWith(".es", StringComparison.OrdinalIgnoreCase) && HighlightEsHints &&
                (Status.Contains("pendiente", StringComparison.OrdinalIgnoreCase) ||
                 Status.StartsWith(".es:", StringComparison.OrdinalIgnoreCase))) return "#F4F0FF";
            return "#FFFFFF";
        }
    }
    /// <summary>
    /// Uses the same case order as StatusForeground so background and text colours stay paired; the
    /// guard covers any status starting with "Posiblemente".
    /// </summary>
    [JsonIgnore] public string StatusBrush => Status switch
    {
        "Registrado" => "#DBF3E7",
        _ when Status.StartsWith("Posiblemente", StringComparison.OrdinalIgnoreCase) => "#FFF0C9",
        "DNS activo · registro pendiente" => "#ECE6FF",
        "WHOIS inaccesible" => "#FBE2E2",
        _ => "#EEEAF8"
    };
    [JsonIgnore] public string StatusForeground => Status switch
    {
        "Registrado" => "#246144",
        _ when Status.StartsWith("Posiblemente", StringComparison.OrdinalIgnoreCase) => "#8B5B00",
        "DNS activo · registro pendiente" => "#5B458E",
        "WHOIS inaccesible" => "#953B3B",
        _ => "#4A3B6F"
    };
    /// <summary>
    /// Plain "WHOIS" gets the same colours as "Confirmado RDAP", though ConfidenceDisplay has no
    /// case for it and shows it raw.
    /// </summary>
    [JsonIgnore] public string ConfidenceBrush => Confidence switch
    {
        "Confirmado RDAP" => "#DBF3E7",
        "WHOIS" => "#DBF3E7",
        "WHOIS orientativo" => "#FFF0C9",
        "Evidencia técnica, no registral" => "#ECE6FF",
        _ => "#F3F0FA"
    };
    [JsonIgnore] public string ConfidenceForeground => Confidence switch
    {
        "Confirmado RDAP" => "#246144",
        "WHOIS" => "#246144",
        "WHOIS orientativo" => "#8B5B00",
        "Evidencia técnica, no registral" => "#5B458E",
        _ => "#4A3B6F"
    };

    /// <summary>
    /// Empty defaults let a new instance fall through to the default branches of every derived
    /// property.
    /// </summary>
    public string Domain { get; set; } = "";
    public string Status { get; set; } = "";
    public string Registrar { get; set; } = "";
    public string Created { get; set; } = "";
    public string Expires { get; set; } = "";
    public string Ip { get; set; } = "";
    public string Detail { get; set; } = "";
    public string Url { get; set; } = "";
    public string CheckedAt { get; set; } = "";
    public string Method { get; set; } = "";
    public string Confidence { get; set; } = "";
    /// <summary>
    /// Read only by RowBrush, where it gates the .es highlight.
    /// </summary>
    public bool HighlightEsHints { get; set; } = true;
}
