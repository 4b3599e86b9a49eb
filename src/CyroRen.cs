/*
 * Talks to a local Ollama server to list the installed models and to turn keyword-research
 * settings into checked keyword suggestions. It also renders a list of domain records as a
 * standalone HTML report in Spanish. The data classes at the end hold each domain's stage,
 * registry lookup result, expiry date and the registrar quotes the user entered. They also compute
 * deadline text and colours from the expiry date. The report reads those computed properties, so
 * its deadline table uses the same day count as the screen colours. PortfolioSnapshot wraps the
 * item list with a format version and a save time, and the members marked JsonIgnore are
 * recomputed on each read instead of being saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace CyroRen {
/// <summary>
/// Each call creates and disposes its own HttpClient, so no connection state is kept between calls.
/// </summary>
public static class OllamaKeywordClient {
    private static readonly Uri Endpoint = new("http://127.0.0.1:11434/api/generate");
    private static readonly Uri ModelsEndpoint = new("http://127.0.0.1:11434/api/tags");

    /// <summary>
    /// Reads the model catalogue within an 8-second timeout. A missing or non-array models property
    /// gives an empty list, while an HTTP error status throws from EnsureSuccessStatusCode.
    /// </summary>
    public static async Task<IReadOnlyList<string>> ListModelsAsync(CancellationToken token){
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
        using var response = await http.GetAsync(ModelsEndpoint, token);
        response.EnsureSuccessStatusCode();
        using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync(token));
        if (!document.RootElement.TryGetProperty("models", out var models) || models.ValueKind != JsonValueKind.Array)
            return Array.Empty<string>();
        // Skips entries that are not objects or have no string name, drops empty names, removes
        // exact duplicates, and keeps at most the first 30 in server order.
        return models.EnumerateArray()
            .Where(m => m.ValueKind == JsonValueKind.Object && m.TryGetProperty("name", out var n) && n.ValueKind == JsonValueKind.String)
            .Select(m => m.GetProperty("name").GetString() ?? "")
            .Where(s => s.Length > 0)
            .Distinct()
            .Take(30)
            .ToArray();
    }

    /// <summary>
    /// Checks the model name and builds a Spanish prompt from the settings. It then posts a
    /// non-streaming JSON request and parses two JSON layers: the server envelope, then the model's
    /// own text inside its response field. Throws InvalidOperationException on an HTTP failure, a
    /// malformed envelope, a missing keywords array or zero usable items.
    /// </summary>
    public static async Task<List<KeywordDiscoveryEngine.Suggestion>> GenerateAsync(KeywordDiscoveryEngine.Settings options,string model,CancellationToken token){
        model=(model??"").Trim();
        // Requires a name of 2 to 100 characters with no line breaks, because it is sent as the
        // model field exactly as typed.
        if(model.Length is < 2 or > 100 || model.Contains('\n') ||model.Contains('\r'))throw new ArgumentException("Introduce el nombre exacto de un modelo ya instalado en Ollama.");
        // The $$ raw string uses doubled braces for interpolation, so the single braces of the
        // JSON shape stay literal. The requested count is Maximum clamped to 10..100; for example,
        // 5 becomes 10 and 150 becomes 100.
        var prompt=$$"""Actúa como asistente de investigación de palabras clave en español. Genera sugerencias distintas, naturales y específicas para el tema. No inventes volumen mensual, CPC ni dificultad SEO. No incluyas URLs ni dominios. Evita afirmar popularidad. Responde SOLO JSON válido con la forma {"keywords":[{"keyword":"...","intent":"Compra|Servicio|Información|Local|Comparación|Principal","reason":"..."}]}. Máximo {{Math.Clamp(options.Maximum,10,100)}} elementos. Tema: {{options.Topic}}. Relacionadas: {{options.AdditionalTopics}}. Público: {{options.Audience}}. Mercado: {{options.Location}}. Objetivo: {{options.Objective}}.""";
        // The client timeout is disabled so the linked token below is the only time limit: the
        // caller's token or 120 seconds, whichever comes first. HttpClient's default 100-second
        // timeout would otherwise cut slow local generations off sooner.
        using var http=new HttpClient{Timeout=Timeout.InfiniteTimeSpan};
        using var cts=CancellationTokenSource.CreateLinkedTokenSource(token);
        cts.CancelAfter(TimeSpan.FromSeconds(120));
        // Setting format to json asks Ollama to limit its output to JSON, and setting stream to
        // false makes the whole answer arrive as one envelope.
        var request=JsonSerializer.Serialize(new{model,prompt,stream=false,format="json",options=new{temperature=0.6}});
        using var content=new StringContent(request,Encoding.UTF8,"application/json");
        using var response=await http.PostAsync(Endpoint,content,cts.Token);
        if(!response.IsSuccessStatusCode)throw new InvalidOperationException($"Ollama respondió HTTP {(int)response.StatusCode}. Revisa que el programa y el modelo estén instalados.");
        using var envelope=JsonDocument.Parse(await response.Content.ReadAsStringAsync(cts.Token));
        if(!envelope.RootElement.TryGetProperty("response",out var wire)||wire.ValueKind!=JsonValueKind.String)throw new InvalidOperationException("Ollama no devolvió una respuesta interpretable.");
        // The response field is itself a JSON text, so it is parsed a second time.
        using var document=JsonDocument.Parse(wire.GetString()??"{}");
        if(!document.RootElement.TryGetProperty("keywords",out var array)||array.ValueKind!=JsonValueKind.Array)throw new InvalidOperationException("El modelo no devolvió la lista JSON esperada. Prueba otro modelo local.");
        var allowed=new HashSet<string>(StringComparer.OrdinalIgnoreCase){"Compra","Servicio","Información","Local","Comparación","Principal"};
        var seen=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var result=new List<KeywordDiscoveryEngine.Suggestion>();
        // Looks at no more than 250 raw items.
        foreach(var it in array.EnumerateArray().Take(250)){
            if(it.ValueKind!=JsonValueKind.Object)continue;
            // Returns an empty string when the key is absent or is not a string, so numbers or
            // nested values count as missing.
            string Get(string key)=>it.TryGetProperty(key,out var v)&&v.ValueKind==JsonValueKind.String?v.GetString()??"":"";
            var kw=KeywordDiscoveryEngine.Normalize(Get("keyword"));
            // Keywords are normalized before the length and duplicate checks. The seen set ignores
            // case, so "Hosting Barato" arriving after "hosting barato" is dropped. Items that
            // contain http anywhere are rejected.
            if(kw.Length<3||kw.Length>100||kw.Contains("http",StringComparison.OrdinalIgnoreCase)||kw.Contains('\n')||!seen.Add(kw))continue;
            // Unknown intents fall back to Exploración. Matching ignores case, but the model's own
            // casing is kept.
            var intent=Get("intent"); if(!allowed.Contains(intent))intent="Exploración";
            var reason=KeywordDiscoveryEngine.Normalize(Get("reason"));
            // Every accepted item gets the fixed origin and an affinity of 65, plus a default
            // reason when none is left after normalization.
            result.Add(new KeywordDiscoveryEngine.Suggestion{Keyword=kw,Intent=intent,Reason=reason.Length>0?reason:"Propuesta de un modelo local; revisar antes de utilizar.",Origin="Ollama local",Affinity=65});
        }
        if(result.Count==0)throw new InvalidOperationException("Ollama no devolvió propuestas válidas.");
        // The list is cut to Maximum clamped to 10..200, keeping the model's order.
        return result.Take(Math.Clamp(options.Maximum,10,200)).ToList();
    }
}

/// <summary>
/// Builds the whole report as one HTML string with inline CSS and no external resources. Every
/// user-entered text passes through H before it is inserted.
/// </summary>
public static class PortfolioReport {
    /// <summary>
    /// HTML-encodes the text, treating null as empty, so a domain name or note containing &lt; or
    /// &amp; cannot break the markup.
    /// </summary>
    private static string H(string text)=>WebUtility.HtmlEncode(text??"");
    /// <summary>
    /// Formats with Spanish grouping and decimal marks; for example, 1234.5 becomes 1.234,50 €.
    /// </summary>
    private static string Euros(decimal amount)=>amount.ToString("N2",CultureInfo.GetCultureInfo("es-ES"))+" €";

    public static string Create(IReadOnlyList<PortfolioDomain> items){
        var sb=new StringBuilder();
        sb.Append("<!doctype html><html lang='es'><head><meta charset='utf-8'><meta name='viewport' content='width=device-width,initial-scale=1'><title>Informe de cartera · CyroRen</title>")
          .Append("<style>body{font:14px 'Segoe UI',Arial,sans-serif;background:#f6f4fb;color:#302a3b;margin:0}main{max-width:1150px;margin:25px auto;padding:15px}header{background:#50368c;color:#fff;padding:26px;border-radius:16px}h1{margin:0 0 8px}h2{color:#50368c;font-size:18px}section{background:#fff;border:1px solid #e5dff2;border-radius:12px;padding:18px;margin:14px 0}table{width:100%;border-collapse:collapse;font-size:12px}th{background:#eee8fa;color:#493779;text-align:left}th,td{padding:8px;border-bottom:1px solid #ebe6f3;vertical-align:top;overflow-wrap:anywhere}small,.muted{color:#71697f}.warn{color:#a54a24;font-weight:700}.ok{color:#26744d;font-weight:700}li{margin:6px 0}footer{text-align:center;color:#777;font-size:12px;padding:15px}@media print{body{background:#fff}main{margin:0;padding:0}section{break-inside:avoid}tr{break-inside:avoid}header{print-color-adjust:exact}}</style></head><body><main>")
          .Append("<header><h1>Informe de cartera de dominios</h1><div>CyroRen 1.9.0 · Creado por Autor Ejemplo · sitio.example</div><div>Generado: ").Append(H(DateTime.Now.ToString("dd/MM/yyyy HH:mm"))).Append(" · Datos guardados localmente</div></header>");
        // Only items in the Contratado stage count as owned. DaysLeft is null for every other
        // stage anyway.
        var owned=items.Where(x=>x.Stage=="Contratado").ToList();
        // Already expired items are included, because negative day counts fall below any reminder
        // window, and ascending order puts the most overdue first. Items with no expiry date drop
        // out because their DaysLeft is null.
        var deadlines=owned.Where(x=>x.DaysLeft is {} d&&d<=x.ReminderDays).OrderBy(x=>x.DaysLeft).ToList();
        sb.Append("<section><h2>Situación</h2><p><b>").Append(items.Count).Append("</b> fichas, <b>").Append(owned.Count).Append("</b> contratados, <b>").Append(deadlines.Count).Append("</b> próximos a vencer o vencidos.</p>")
          .Append("<p class='muted'>Las fechas y ofertas se han introducido manualmente. Revisa siempre la fecha y renovación real con el proveedor. No existe comprobación automática de precios ni de contratación.</p></section>");
        // The due-dates section is written only when at least one item is due.
        if(deadlines.Count>0){
            sb.Append("<section><h2>Vencimientos que requieren atención</h2><table><tr><th>Dominio</th><th>Registrador</th><th>Caducidad</th><th>Días restantes</th><th>Auto-renovación declarada</th></tr>");
            foreach(var x in deadlines) sb.Append("<tr><td><b>").Append(H(x.Domain)).Append("</b></td><td>").Append(H(x.RegistrarSelected)).Append("</td><td>").Append(H(x.ExpiresText)).Append("</td><td class='warn'>").Append(H(x.DeadlineText)).Append("</td><td>").Append(x.AutoRenew?"Sí (revisar)":"No / desconocido").Append("</td></tr>");
            sb.Append("</table></section>");
        }
        sb.Append("<section><h2>Relación de dominios</h2><table><tr><th>Dominio</th><th>Fase</th><th>Resultado de la última consulta</th><th>Registrador</th><th>Vencimiento</th><th>Origen / motivo</th></tr>");
        // Rows are grouped alphabetically by the stored stage value, not in pipeline order, and
        // then sorted by domain.
        foreach(var x in items.OrderBy(x=>x.Stage).ThenBy(x=>x.Domain)){
            sb.Append("<tr><td><b>").Append(H(x.Domain)).Append("</b></td><td>").Append(H(x.Stage))
              .Append("</td><td>").Append(H(x.RegistryStatus)).Append("<br><small>").Append(H(x.RegistryCheckedAt?.ToString("dd/MM/yyyy")??"Sin fecha")).Append("</small></td><td>").Append(H(x.RegistrarSelected))
              .Append("</td><td>").Append(H(x.ExpiresText)).Append("</td><td>").Append(H(x.Keyword)).Append("<br><small>").Append(H(x.Rationale)).Append("</small></td></tr>");
        }
        sb.Append("</table></section>");
        sb.Append("<section><h2>Comparador de registradores (tarifas facilitadas por el usuario)</h2><p class='muted'>Ejemplo anual: 3 años = precio de alta del primero + 2 renovaciones. Son importes orientativos y NO incluyen impuestos, extras, cambios de tarifa, servicios opcionales o restricciones de promociones salvo que tú los hayas anotado.</p>");
        // Only domains with at least one quote get a subsection. Within it, quotes run from the
        // lowest three-year estimate upward.
        foreach(var x in items.Where(x=>x.Quotes.Count>0).OrderBy(x=>x.Domain)){
            sb.Append("<h3>").Append(H(x.Domain)).Append("</h3><table><tr><th>Proveedor</th><th>Alta</th><th>Renovación/año</th><th>Estimación 3 años</th><th>Fecha anotada</th><th>Condiciones</th></tr>");
            foreach(var q in x.Quotes.OrderBy(q=>q.ThreeYears)) sb.Append("<tr><td>").Append(H(q.Registrar)).Append("</td><td>").Append(H(Euros(q.FirstYear))).Append("</td><td>").Append(H(Euros(q.RenewalYear))).Append("</td><td><b>").Append(H(Euros(q.ThreeYears))).Append("</b></td><td>").Append(H(q.RecordedAt.ToString("dd/MM/yyyy"))).Append("</td><td>").Append(H(q.Notes)).Append("</td></tr>");
            sb.Append("</table>");
        }
        // The closing checklist and footer are fixed text, and they close the main, body and html
        // elements opened at the start.
        sb.Append("</section><section><h2>Comprobaciones antes de registrar o transferir</h2><ol>")
          .Append("<li>Confirmar el estado y disponibilidad comercial con el registro o un registrador acreditado; una ausencia RDAP o DNS no es garantía.</li>")
          .Append("<li>Comprobar marcas y derechos de terceros (OEPM / EUIPO), variantes y posibles conflictos.</li>")
          .Append("<li>Revisar coste de renovación, IVA, extras, transferencias, condiciones promocionales, duración y soporte.</li>")
          .Append("<li>Definir titular, cuenta corporativa, seguridad 2FA, DNSSEC, renovación y acceso a la facturación.</li>")
          .Append("<li>Si el dominio ya es propio, verificar en el panel del registrador la caducidad, no confiar solo en la fecha de esta cartera.</li></ol></section>")
          .Append("<footer>CyroRen · Informe local · No tramita compras, reservas ni renovaciones</footer></main></body></html>");
        return sb.ToString();
    }
}
/// <summary>
/// ThreeYears is one first-year price plus two renewals; for example, 10 and 15 give 10 + 30 = 40.
/// It and its text form are derived, so only the entered prices are serialized. RecordedAt defaults
/// to the moment the quote is constructed.
/// </summary>
public sealed class RegistrarQuote { public string Registrar { get; set; } = ""; public string Site { get; set; } = ""; public decimal FirstYear { get; set; } public decimal RenewalYear { get; set; } [JsonIgnore] public decimal ThreeYears => FirstYear + RenewalYear * 2; [JsonIgnore] public string ThreeYearsText => ThreeYears.ToString("N2",CultureInfo.GetCultureInfo("es-ES"))+" €"; public string Notes { get; set; } = ""; public DateTime RecordedAt { get; set; } = DateTime.Now; }
/// <summary>
/// One tracked domain. Its stored fields are plain Spanish strings and dates, and the JsonIgnore
/// members derive display text and colours from them each time they are read.
/// </summary>
public sealed class PortfolioDomain {
    /// <summary>
    /// Known stage values are passed to Localization.T by key; any other value is shown as stored.
    /// </summary>
    public string Domain { get; set; } = ""; public string Stage { get; set; } = "Propuesto"; [JsonIgnore] public string StageDisplay=>Stage switch {"Propuesto"=>Localization.T("portfolio.stage.proposed"),"Preseleccionado"=>Localization.T("portfolio.stage.shortlisted"),"Pendiente compra"=>Localization.T("portfolio.stage.pending"),"Contratado"=>Localization.T("portfolio.stage.purchased"),"Descartado"=>Localization.T("portfolio.stage.rejected"),_=>Stage};
    public string Keyword { get; set; } = ""; public string Rationale { get; set; } = ""; public int? IdeaScore { get; set; }
    /// <summary>
    /// Sin consultar marks a domain that has not been checked. Any other status is shown through
    /// the StatusDisplay of a temporary DomainResult.
    /// </summary>
    public string RegistryStatus { get; set; } = "Sin consultar"; [JsonIgnore] public string RegistryStatusDisplay=>RegistryStatus=="Sin consultar"?Localization.T("portfolio.not_checked"):new DomainResult{Status=RegistryStatus}.StatusDisplay; public string RegistryConfidence { get; set; } = ""; public string RegistrySource { get; set; } = ""; public DateTime? RegistryCheckedAt { get; set; }
    /// <summary>
    /// ReminderDays, 30 by default, sets how many days before expiry an owned domain counts as due.
    /// </summary>
    public DateTime? AcquiredOn { get; set; } public DateTime? ExpiresOn { get; set; } public string RegistrarSelected { get; set; } = ""; public bool AutoRenew { get; set; } public int ReminderDays { get; set; } = 30;
    public string Notes { get; set; } = ""; public DateTime CreatedAt { get; set; } = DateTime.Now; public DateTime ModifiedAt { get; set; } = DateTime.Now; public List<RegistrarQuote> Quotes { get; set; } = new();
    /// <summary>
    /// Batch selection is screen state only and is not saved.
    /// </summary>
    [JsonIgnore] public bool SelectedForBatch { get; set; }
    /// <summary>
    /// Compares dates without their time parts, so the result is whole calendar days. For example,
    /// an expiry three days from today gives 3 and yesterday gives -1. The value is null unless the
    /// stage is Contratado and an expiry date is set.
    /// </summary>
    [JsonIgnore] public int? DaysLeft => Stage=="Contratado" && ExpiresOn is {} d ? (d.Date-DateTime.Today).Days : null;
    /// <summary>
    /// Negative counts are negated before formatting, so -1 goes into the expired template as 1.
    /// Zero uses the today text.
    /// </summary>
    [JsonIgnore] public string DeadlineText => DaysLeft is {} d ? (d<0?string.Format(Localization.T("portfolio.expired"),-DaysLeft):d==0?Localization.T("portfolio.today"):string.Format(Localization.T("portfolio.days"),DaysLeft)) : "—";
    /// <summary>
    /// Has four bands: expired or due today, inside the reminder window, later than that, and no
    /// deadline. With ReminderDays at 30, 3 days left picks the second colour and 45 days left
    /// picks the third.
    /// </summary>
    [JsonIgnore] public string DeadlineBrush => DaysLeft is {} d ? d<=0 ? "#FBE2E2" : d<=ReminderDays ? "#FFF0C9" : "#DBF3E7" : "#F1EDF9";
    /// <summary>
    /// Uses the same bands as DeadlineBrush to pick the matching text colour.
    /// </summary>
    [JsonIgnore] public string DeadlineInk => DaysLeft is {} d ? d<=0 ? "#963B3B" : d<=ReminderDays ? "#835800" : "#236846" : "#5C4B80";
    [JsonIgnore] public string ExpiresText => ExpiresOn?.ToString("dd/MM/yyyy") ?? "—";
}
/// <summary>
/// Root object for saving to disk. FormatVersion starts at 1 and SavedAt at the time the snapshot
/// is created.
/// </summary>
public sealed class PortfolioSnapshot { public int FormatVersion { get; set; } = 1; public DateTime SavedAt { get; set; } = DateTime.Now; public List<PortfolioDomain> Items { get; set; } = new(); }
}
