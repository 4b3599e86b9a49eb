/*
 * Turns keyword rows into scored domain-name ideas. Generate first filters rows by category and
 * non-informational intent, keeps the highest-volume row per accent-folded keyword, and tokenizes
 * each one. It then ranks rows with commercial wording first, then by capped volume, and keeps
 * 180. For each row, the chosen style builds candidate stems; the local Add function slugs,
 * validates and scores each stem and writes one idea per extension into a dictionary that keeps
 * the best score per domain. Finally ideas are grouped by stem, ordered by best score, volume and
 * name, and emitted extension by extension until the clamped maximum is reached.
 */
using System.Text;

namespace CyroRen;

public static class CreativeDomainGenerator
{
    /// <summary>
    /// Filler words dropped by Tokens; the set ignores case, though Tokens already receives
    /// lowercased text.
    /// </summary>
    private static readonly HashSet<string> StopWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "de","del","la","las","los","el","en","para","por","con","y","a","al","un","una","unos","unas",
        "como","cual","que","mejor","mejores","tipo","tipos","online","precio","precios","barato",
        "baratos","comprar","compra","venta","tienda","donde","cerca","forma","hacer","casero","casera"
    };

    /// <summary>
    /// Prefixes are compared with the accent-folded, lowercased keyword, so entries are written
    /// without accents; the trailing space makes each one match a whole word.
    /// </summary>
    private static readonly string[] Informational =
    {
        "como se ","que es ","definicion de ","tutorial de ","historia de "
    };

    /// <summary>
    /// Matched as substrings of the folded keyword, both to rank rows in Generate and to add 13
    /// points in Add.
    /// </summary>
    private static readonly string[] Commercial =
    {
        "comprar","venta","tienda","precio","oferta","alquiler","reserva",
        "contratar","presupuesto","servicio","profesional","curso","consultoria","reparacion"
    };

    public sealed record Settings(string Category, string Style, string Extensions, string Brand, string Location, int Maximum);

    /// <summary>
    /// Decomposes to FormD, drops nonspacing marks (accents), lowercases and recomposes, so "Señal"
    /// becomes "senal"; null becomes "".
    /// </summary>
    private static string Ascii(string? value)
    {
        var normalized = (value ?? "").Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(normalized.Length);
        foreach (var ch in normalized)
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch) != System.Globalization.UnicodeCategory.NonSpacingMark)
                sb.Append(char.ToLowerInvariant(ch));
        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Splits on each run of characters outside a-z0-9 and keeps at most the first 10 tokens that
    /// are longer than one character, not stop words and not all digits; "Comprar zapatos de mujer
    /// 2024" gives ["zapatos", "mujer"].
    /// </summary>
    private static string[] Tokens(string text) =>
        System.Text.RegularExpressions.Regex.Split(Ascii(text), "[^a-z0-9]+")
            .Where(x => x.Length > 1 && !StopWords.Contains(x) && !x.All(char.IsDigit))
            .Take(10).ToArray();

    /// <summary>
    /// Folds and strips everything outside a-z0-9, so "Mi Marca!" becomes "mimarca".
    /// </summary>
    private static string Slug(string text) =>
        System.Text.RegularExpressions.Regex.Replace(Ascii(text), "[^a-z0-9]", "");

    private static bool InTopic(string keyword, string category)
    {
        // An empty category disables topic filtering.
        if (string.IsNullOrWhiteSpace(category)) return true;
        var k = Ascii(keyword);
        // Category may list several terms split by comma or semicolon; a keyword passes if its
        // folded text contains any term of two or more characters, so a category made only of
        // one-letter terms rejects every keyword.
        return category.Split([',',';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(Ascii)
            .Any(term => term.Length > 1 && k.Contains(term, StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsInformational(string keyword)
    {
        var k = Ascii(keyword).Trim();
        return Informational.Any(x => k.StartsWith(x, StringComparison.OrdinalIgnoreCase))
               || k.StartsWith("como ") || k.StartsWith("cuando ") || k.StartsWith("por que ");
    }

    /// <summary>
    /// Splits on commas, semicolons and whitespace, strips leading dots and lowercases; ".ES, com"
    /// yields ["es", "com"]; at most 8 distinct entries of 2–24 characters from a-z, digits and
    /// hyphen survive.
    /// </summary>
    private static List<string> Suffixes(string? raw)
    {
        var list = (raw ?? "")
            .Split([',',';',' ', '\n','\r','\t'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => x.TrimStart('.').ToLowerInvariant())
            .Where(x => System.Text.RegularExpressions.Regex.IsMatch(x, "^[a-z0-9-]{2,24}$"))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(8)
            .ToList();
        // Falls back to es and com when no valid extension was given.
        if (list.Count == 0) list.AddRange(["es","com"]);
        return list;
    }

    public static List<DomainIdea> Generate(IReadOnlyList<KeywordRow> source, Settings options)
    {
        if (source.Count == 0) return [];
        var suffixes = Suffixes(options.Extensions);
        // Out-of-range requests are pulled into 10..150: 0 becomes 10, 500 becomes 150.
        var max = Math.Clamp(options.Maximum, 10, 150);
        var brand = Slug(options.Brand);
        var location = Slug(options.Location);
        // Overlong values are discarded; later checks also require 3..18 characters, so a
        // 20-character slug is kept here but never used.
        if (brand.Length > 24) brand = "";
        if (location.Length > 24) location = "";
        var style = options.Style;

        // Deduplication happens before tokenizing, and rows with no usable tokens or more than
        // five are dropped after it.
        var usable = source
            .Where(x => InTopic(x.Keyword, options.Category) && !IsInformational(x.Keyword))
            .GroupBy(x => Ascii(x.Keyword).Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => g.OrderByDescending(x => x.MonthlySearches).First())
            .Select(x => new { Row = x, Words = Tokens(x.Keyword) })
            .Where(x => x.Words.Length is >= 1 and <= 5)
            .OrderByDescending(x => Commercial.Any(word => Ascii(x.Row.Keyword).Contains(word)) ? 1 : 0)
            .ThenByDescending(x => Math.Min(x.Row.MonthlySearches, 5000))
            .Take(180)
            .ToList();

        // Keyed by full domain without case, so a later candidate replaces an earlier one only
        // with a strictly higher score.
        var results = new Dictionary<string, DomainIdea>(StringComparer.OrdinalIgnoreCase);

        void Add(string stem, KeywordRow sourceRow, string kind, string explanation, int adjustment)
        {
            stem = Slug(stem);
            // Stems outside 5..32 characters or made only of digits are ignored after slugging.
            if (stem.Length < 5 || stem.Length > 32 || stem.All(char.IsDigit)) return;
            var commercial = Commercial.Any(word => Ascii(sourceRow.Keyword).Contains(word));
            var demand = Math.Log10(Math.Min(sourceRow.MonthlySearches, 5000) + 1);
            // Example: 999 searches, commercial keyword, adjustment 5, 12-letter stem: demand is
            // log10(1000) = 3, so 32 + 21 + 13 + 5 + 9 = 80. A 25-letter stem loses the 9 bonus
            // and pays (25 − 19) × 2 = 12.
            var score = Math.Clamp((int)Math.Round(32 + 7 * demand + (commercial ? 13 : 0) + adjustment + (stem.Length <= 17 ? 9 : 0) - Math.Max(0, stem.Length - 19) * 2), 5, 95);

            foreach (var ext in suffixes)
            {
                var domain = stem + "." + ext;
                var item = new DomainIdea
                {
                    Domain = domain,
                    Keyword = sourceRow.Keyword,
                    Searches = sourceRow.MonthlySearches,
                    Competition = sourceRow.Competition,
                    Score = score,
                    Type = kind,
                    RegistryStatus = "Sin consultar",
                    Reason = explanation + ". Origen: «" + sourceRow.Keyword + "» (" +
                             (sourceRow.HasSearchVolume ? sourceRow.MonthlySearches.ToString("N0") + " búsquedas mensuales estimadas en el estudio" : "volumen sin medir") +
                             "). Puntos heurísticos: longitud, relación temática e intención comercial. No supone disponibilidad, protección de marca ni potencial SEO garantizado."
                };
                // On equal scores the first idea added wins.
                if (!results.TryGetValue(domain, out var old) || item.Score > old.Score)
                    results[domain] = item;
            }
        }

        foreach (var item in usable)
        {
            var row = item.Row;
            var words = item.Words;
            var compact = string.Concat(words);
            var shortened = string.Concat(words.Take(2));
            var product = words[0];

            // "Equilibrado" enables all three branches; any style string not listed produces no
            // candidates at all.
            if (style is "Equilibrado" or "Descriptivo")
            {
                Add(compact, row, "Descriptivo", "Coincide con una búsqueda real simplificada", 5);
                if (words.Length >= 2)
                {
                    Add(shortened, row, "Corto", "Versión abreviada de la keyword", 8);
                    // words.Reverse() is the LINQ sequence reversal over the array.
                    Add(string.Concat(words.Reverse()), row, "Descriptivo", "Invierte términos para explorar una alternativa", -1);
                }
                if (location.Length is >= 3 and <= 18)
                    Add(product + location, row, "Geográfico", "Combina el producto con la localidad indicada", 7);
            }

            if (style is "Equilibrado" or "Comercial")
            {
                Add("pro" + product, row, "Comercial", "Enfoque profesional", 3);
                Add(product + "directo", row, "Comercial", "Nombre de acceso directo al sector", 4);
                Add("soluciones" + product, row, "Comercial", "Enfoque de soluciones; revisar si encaja con el negocio", 2);
                Add("zona" + product, row, "Comercial", "Nombre comercial genérico", -2);
            }

            if (style is "Equilibrado" or "Marca")
            {
                if (brand.Length is >= 3 and <= 18)
                {
                    Add(brand + product, row, "Marca", "Combina la marca aportada con el producto", 8);
                    Add(product + brand, row, "Marca", "Alternativa con producto seguido de marca", 5);
                    if (location.Length is >= 3 and <= 18)
                        Add(brand + location, row, "Marca local", "Une la marca y la localidad", 4);
                }
                else if (style == "Marca")
                {
                    Add("club" + product, row, "Comunidad", "Nombre orientado a comunidad; comprobar posibles marcas", 0);
                    Add("nexo" + product, row, "Evocador", "Nombre evocador genérico; verificar posibles marcas", 1);
                }
            }
        }

        // Groups by the stem before the last dot, so every extension of one stem sorts together.
        var grouped = results.Values
            .GroupBy(x => x.Domain[..x.Domain.LastIndexOf('.')], StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(g => g.Max(x => x.Score))
            .ThenByDescending(g => g.Max(x => Math.Min(x.Searches, 5000)))
            .ThenBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var final = new List<DomainIdea>();
        // Extensions follow Suffixes order within each stem, and the limit can cut a stem's
        // extensions off partway.
        foreach (var group in grouped)
        {
            foreach (var ext in suffixes)
            {
                var item = group.FirstOrDefault(x => x.Domain.EndsWith("." + ext, StringComparison.OrdinalIgnoreCase));
                if (item is null) continue;
                final.Add(item);
                if (final.Count >= max) return final;
            }
        }
        return final;
    }
}
