/*
 * Builds a ranked list of keyword ideas from a main topic and optional extra topics, audience and
 * location, using only fixed phrase templates. Generate normalizes the inputs and sends every
 * candidate through its local add helper, which filters the phrase, drops duplicates by an accent-
 * and case-insensitive key, and applies a boost based on the objective. Candidates are added in a
 * fixed order: per-theme templates, then cross-topic pairs, then low-score exploratory suffixes.
 * Because add keeps the first phrase stored under a key, earlier templates win duplicates, and the
 * final list is sorted and cut to the clamped maximum.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace CyroRen;

public static class KeywordDiscoveryEngine
{
    /// <summary>
    /// Null becomes empty, whitespace runs collapse to one space, and text over 100 characters is
    /// cut and trimmed again so the cut leaves no trailing space.
    /// </summary>
    public static string Normalize(string raw) { var c = Regex.Replace((raw ?? "").Trim(), @"\s+", " "); return c.Length <= 100 ? c : c[..100].Trim(); }
    /// <summary>
    /// Lowercases invariantly, decomposes to FormD and drops non-spacing marks, so "Guía" and
    /// "guia" produce the same key, then collapses whitespace.
    /// </summary>
    private static string Key(string value) { var sb = new StringBuilder(); foreach (var c in value.ToLowerInvariant().Normalize(NormalizationForm.FormD)) if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c); return Regex.Replace(sb.ToString(), @"\s+", " ").Trim(); }

    public static List<Suggestion> Generate(Settings settings)
    {
        var topic = Normalize(settings.Topic);
        // Callers must handle this ArgumentException; no suggestions are produced for a topic
        // shorter than 3 characters after normalizing.
        if (topic.Length < 3) throw new ArgumentException("Describe una temática con al menos 3 caracteres.");
        // A request for 5 becomes 10, and 500 becomes 200.
        int max = Math.Clamp(settings.Maximum, 10, 200);
        // A missing objective defaults to "equilibrado" after lowercasing, which matches no boost
        // case, so every score stays at its base value.
        string location = Normalize(settings.Location), audience = Normalize(settings.Audience), objective = (settings.Objective ?? "Equilibrado").ToLowerInvariant();
        // Extra topics are split on commas, semicolons and line breaks, kept only at 3 to 60
        // characters, deduplicated ignoring case but not accents, and capped at 12.
        var additional = (settings.AdditionalTopics ?? "").Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(Normalize).Where(x => x.Length is >= 3 and <= 60).Distinct(StringComparer.OrdinalIgnoreCase).Take(12).ToArray();
        // Keys come from Key, so phrases that differ only in accents, case or spacing share one
        // entry.
        var all = new Dictionary<string, Suggestion>(StringComparer.OrdinalIgnoreCase);
        void add(string phrase, string intent, string reason, int baseScore, string origin = "Local")
        {
            // Rejects phrases without two consecutive letters, such as "12 3 45".
            phrase = Normalize(phrase); if (phrase.Length < 3 || phrase.Length > 115 || !Regex.IsMatch(phrase, @"[\p{L}]{2}", RegexOptions.CultureInvariant)) return;
            // The first phrase added for a key wins, and later ones are ignored.
            var key = Key(phrase); if (all.ContainsKey(key)) return;
            // For example, with objective "ventas", "precio de X" for the main topic scores 74 +
            // 10 + 12 = 96, while the "Principal" phrase under "dominios" reaches 107 and is
            // clamped to 100.
            int boost = (objective, intent) switch { ("ventas", "Compra") => 12, ("clientes", "Servicio") => 12, ("seo", "Información") => 12, ("dominios", "Principal") => 12, _ => 0 };
            all[key] = new Suggestion { Keyword = phrase, Intent = intent, Reason = reason, Affinity = Math.Clamp(baseScore + boost, 0, 100), Origin = origin };
        }
        var themes = new[] { topic }.Concat(additional).ToArray();
        foreach (var t in themes)
        {
            // The main topic gets +10 only on exact, case-sensitive equality. An extra topic
            // differing only in case gets no bonus, but its phrases share keys with the main
            // topic's phrases, so they are dropped.
            int topicBonus = t == topic ? 10 : 0;
            add(t, "Principal", "Coincide con la temática proporcionada; no implica volumen de búsquedas.", 85 + topicBonus);
            add(t + " online", "Compra", "Modificador de búsqueda online; revisar si encaja en el negocio.", 68 + topicBonus);
            add("precio de " + t, "Compra", "Posible interés por conocer precios.", 74 + topicBonus);
            add("comprar " + t, "Compra", "Consulta comercial orientativa; útil si se venden productos.", 70 + topicBonus);
            add("ofertas de " + t, "Compra", "Consulta relacionada con ofertas o promociones.", 61 + topicBonus);
            add(t + " para empresas", "Servicio", "Variante para público corporativo.", 68 + topicBonus);
            add("servicios de " + t, "Servicio", "Posible búsqueda de proveedores o profesionales.", 72 + topicBonus);
            add("contratar " + t, "Servicio", "Búsqueda con posible intención de contratación.", 76 + topicBonus);
            add("especialistas en " + t, "Servicio", "Búsqueda de profesionales especializados.", 68 + topicBonus);
            add("consultoría de " + t, "Servicio", "Variante de servicio profesional, según el sector.", 62 + topicBonus);
            add("mejores " + t, "Comparación", "Consulta comparativa; no es un ranking real.", 70 + topicBonus);
            add(t + " opiniones", "Comparación", "Variación orientada a valoraciones y experiencias.", 66 + topicBonus);
            add("alternativas de " + t, "Comparación", "Búsqueda de opciones, soluciones o proveedores alternativos.", 63 + topicBonus);
            add("tipos de " + t, "Información", "Búsqueda informativa para clasificar alternativas.", 66 + topicBonus);
            add("guía de " + t, "Información", "Tema potencial para una guía introductoria.", 70 + topicBonus);
            add("ventajas de " + t, "Información", "Interés por beneficios o características.", 65 + topicBonus);
            add(t + " para principiantes", "Información", "Búsqueda dirigida a usuarios que se inician.", 58 + topicBonus);
            if (settings.IncludeQuestions)
            {
                add("qué es " + t, "Información", "Pregunta introductoria habitual; demanda no contrastada.", 68 + topicBonus);
                add("cómo elegir " + t, "Información", "Pregunta de evaluación y selección.", 73 + topicBonus);
                add("cómo funciona " + t, "Información", "Pregunta sobre funcionamiento.", 65 + topicBonus);
                add("cuánto cuesta " + t, "Compra", "Pregunta de precio; datos económicos no disponibles.", 75 + topicBonus);
                add("dónde encontrar " + t, "Compra", "Pregunta de localización de productos o servicios.", 62 + topicBonus);
            }
            // Audience and location need at least 2 characters before their templates are used.
            if (audience.Length > 1)
            {
                add(t + " para " + audience, "Servicio", "Audiencia definida por el usuario.", 80 + topicBonus);
                add("mejores " + t + " para " + audience, "Comparación", "Comparación dentro del público indicado.", 72 + topicBonus);
                add(t + " adaptado a " + audience, "Servicio", "Variante dirigida al público indicado.", 68 + topicBonus);
            }
            if (settings.IncludeGeo && location.Length > 1)
            {
                add(t + " en " + location, "Local", "Referencia al mercado o ubicación introducidos.", 82 + topicBonus);
                add("empresas de " + t + " en " + location, "Local", "Posible búsqueda de empresas locales.", 74 + topicBonus);
                add("servicios de " + t + " en " + location, "Local", "Búsqueda geográfica de servicios.", 76 + topicBonus);
                add("comprar " + t + " en " + location, "Local", "Combinación geográfica y de compra.", 70 + topicBonus);
            }
        }
        // Skips pairing the topic with an extra topic that has the same key, which would otherwise
        // produce phrases like "X y X".
        foreach (var other in additional) if (Key(topic) != Key(other))
            {
                add(topic + " y " + other, "Principal", "Cruce de dos temas introducidos por el usuario.", 73);
                add(topic + " para " + other, "Servicio", "Aplicación de un tema relacionado al tema principal.", 68);
                if (settings.IncludeQuestions) add("cómo aplicar " + other + " en " + topic, "Información", "Idea de contenido cruzando conceptos suministrados.", 66);
            }
        // Fixed score 48, and "Exploración" never gets a boost, so these phrases only fill space
        // left below the template results.
        foreach (var t in themes) foreach (var m in new[] { "profesional", "a medida", "de calidad", "para negocios", "soluciones", "tendencias", "recomendaciones", "comparativa", "costes", "ejemplos", "errores frecuentes", "beneficios", "formación", "mantenimiento" }) add(t + " " + m, "Exploración", "Combinación exploratoria local, no validada en buscadores.", 48);
        // Sorts by descending affinity, breaks ties by keyword using the current culture ignoring
        // case, then keeps the first max entries.
        return all.Values.OrderByDescending(x => x.Affinity).ThenBy(x => x.Keyword, StringComparer.CurrentCultureIgnoreCase).Take(max).ToList();
    }

    public sealed record Settings(string Topic, string AdditionalTopics, string Audience, string Location, string Objective, int Maximum, bool IncludeQuestions, bool IncludeGeo);
    /// <summary>
    /// SearchVolume is a constant label, and Generate never sets Selected.
    /// </summary>
    public sealed class Suggestion { public bool Selected { get; set; } public string Keyword { get; set; } = ""; public string Intent { get; set; } = ""; public string Reason { get; set; } = ""; public int Affinity { get; set; } public string SearchVolume => "Sin medir"; public string Origin { get; set; } = "Local"; }
}
