/*
 * Keeps a domain portfolio as one JSON file under the user's local application data folder, read
 * through Load and Parse and written through Save. Load returns an empty list when the file is
 * absent; otherwise Parse rejects bad versions, counts, duplicates and negative prices, and
 * rewrites each domain into its normalized form. The three update methods each load the whole
 * list, change entries in memory and save it back, and Normalize is the shared check for domain
 * names. Save writes a temporary file first and swaps it in, keeping the previous file as a ".bak"
 * copy.
 */
namespace CyroRen;

public static class PortfolioStore
{
    /// <summary>
    /// Shared by reading and writing: property names match case-insensitively on parse, and saved
    /// output is indented.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions Pretty = new()
    {
        PropertyNameCaseInsensitive = true,
        WriteIndented = true
    };

    public static string DirectoryPath =>
        System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "CyroRen");

    public static string FilePath => System.IO.Path.Combine(DirectoryPath, "cartera.json");

    public static string Normalize(string text)
    {
        // The trailing dot is dropped, so " Ejemplo.ES. " and "ejemplo.es" both become
        // "ejemplo.es" and compare equal.
        string domain = text.Trim().TrimEnd('.').ToLowerInvariant();
        // These quick shape checks run on the lowered text before IDN conversion, so the 253 limit
        // applies to the text as typed.
        if (domain.Length < 4 || domain.Length > 253 || !domain.Contains('.') || domain.Contains('/') || domain.Contains(' '))
        {
            throw new System.ArgumentException("Escribe un dominio completo válido, por ejemplo ejemplo.es.");
        }

        try
        {
            var idn = new System.Globalization.IdnMapping();
            // Each label is converted on its own, so non-ASCII labels become ASCII-compatible
            // forms. Any ArgumentException from the conversion is reported with the message below
            // instead.
            domain = System.String.Join('.', domain.Split('.').Select(part => idn.GetAscii(part)));
        }
        catch (System.ArgumentException)
        {
            throw new System.ArgumentException("El dominio contiene caracteres inválidos.");
        }

        // Each label must be 1 to 63 lowercase letters, digits or hyphens, and may not start or
        // end with a hyphen. For example, "a-.es" fails.
        if (domain.Split('.').Any(p => p.Length is < 1 or > 63 || !System.Text.RegularExpressions.Regex.IsMatch(p, "^[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$")))
        {
            throw new System.ArgumentException("El dominio contiene etiquetas inválidas.");
        }

        return domain;
    }

    public static System.Collections.Generic.List<PortfolioDomain> Load()
    {
        if (!System.IO.File.Exists(FilePath))
        {
            return [];
        }

        // A malformed file throws from Parse, or from Normalize, rather than giving back part of
        // the list.
        return Parse(System.IO.File.ReadAllText(FilePath, System.Text.Encoding.UTF8)).Items;
    }

    public static PortfolioSnapshot Parse(string json)
    {
        var snapshot = System.Text.Json.JsonSerializer.Deserialize<PortfolioSnapshot>(json, Pretty)
            ?? throw new System.IO.InvalidDataException("El archivo JSON está vacío o no es válido.");
        if (snapshot.FormatVersion != 1)
        {
            throw new System.IO.InvalidDataException("Versión de copia de seguridad no compatible.");
        }

        if (snapshot.Items is null || snapshot.Items.Count > 10000)
        {
            throw new System.IO.InvalidDataException("Número de dominios no válido en el fichero.");
        }

        // Duplicates are checked after normalization, so "Ejemplo.es" and "ejemplo.es." collide.
        var names = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var item in snapshot.Items)
        {
            // The stored name is replaced by its normalized form, so callers only ever receive the
            // normalized names.
            item.Domain = Normalize(item.Domain);
            if (!names.Add(item.Domain))
            {
                throw new System.IO.InvalidDataException("Dominio duplicado en la copia: " + item.Domain);
            }

            if (item.Quotes is null || item.Quotes.Count > 500)
            {
                throw new System.IO.InvalidDataException("Ofertas inválidas para " + item.Domain);
            }

            if (item.Quotes.Any(q => q.FirstYear < 0 || q.RenewalYear < 0))
            {
                throw new System.IO.InvalidDataException("Precios negativos en " + item.Domain);
            }

            // Out-of-range reminder days are clamped rather than rejected: 0 becomes 1 and 400
            // becomes 365.
            item.ReminderDays = System.Math.Clamp(item.ReminderDays, 1, 365);
        }

        return snapshot;
    }

    public static void Save(System.Collections.Generic.IReadOnlyCollection<PortfolioDomain> entries)
    {
        if (entries.Count > 10000)
        {
            throw new System.InvalidOperationException("La cartera supera el límite de 10.000 dominios.");
        }

        System.IO.Directory.CreateDirectory(DirectoryPath);
        // Sorting by domain keeps the order of the file stable between saves.
        var snapshot = new PortfolioSnapshot { Items = entries.OrderBy(x => x.Domain).ToList() };
        string json = System.Text.Json.JsonSerializer.Serialize(snapshot, Pretty);
        string temp = FilePath + ".tmp";
        // The text is written as UTF-8 without a byte-order mark.
        System.IO.File.WriteAllText(temp, json, new System.Text.UTF8Encoding(false));

        try
        {
            if (System.IO.File.Exists(FilePath))
            {
                // Replace swaps in the new file and keeps the old one as ".bak". On the first save
                // there is nothing to replace, so the file is moved instead.
                System.IO.File.Replace(temp, FilePath, FilePath + ".bak");
            }
            else
            {
                System.IO.File.Move(temp, FilePath);
            }
        }
        finally
        {
            // Clears a leftover temporary file if Replace or Move threw.
            if (System.IO.File.Exists(temp))
            {
                System.IO.File.Delete(temp);
            }
        }
    }

    public static int MergeIdeas(System.Collections.Generic.IEnumerable<DomainIdea> ideas)
    {
        // Ideas whose normalized domain is already listed are skipped, including repeats earlier
        // in the same batch, because new entries join this list at once. An invalid name throws
        // from Normalize before anything is saved.
        var entries = Load();
        int added = 0;
        foreach (var idea in ideas)
        {
            string domain = Normalize(idea.Domain);
            if (entries.FirstOrDefault(x => x.Domain.Equals(domain, System.StringComparison.OrdinalIgnoreCase)) is null)
            {
                entries.Add(new PortfolioDomain
                {
                    Domain = domain,
                    Keyword = idea.Keyword,
                    IdeaScore = idea.Score,
                    Rationale = idea.Reason,
                    RegistryStatus = "Sin consultar"
                });
                added++;
            }
        }

        // Nothing is written when every idea was already known.
        if (added > 0)
        {
            Save(entries);
        }

        return added;
    }

    public static int UpdateKnownResults(System.Collections.Generic.IEnumerable<DomainResult> results)
    {
        // Unlike the other updates, this method does nothing when no file exists yet.
        if (!System.IO.File.Exists(FilePath))
        {
            return 0;
        }

        var entries = Load();
        // Result domains are looked up as given, ignoring case, without Normalize. Parse has
        // already rejected duplicate keys.
        var lookup = entries.ToDictionary(x => x.Domain, System.StringComparer.OrdinalIgnoreCase);
        int updated = 0;
        foreach (var result in results)
        {
            if (!lookup.TryGetValue(result.Domain, out var entry))
            {
                continue;
            }

            // Only these statuses overwrite stored registry data. Any other status leaves the
            // entry untouched.
            bool definitive = result.Status == "Registrado" || result.Status.StartsWith("Posiblemente", System.StringComparison.OrdinalIgnoreCase) || result.Status == "DNS activo · registro pendiente";
            if (definitive)
            {
                entry.RegistryStatus = result.Status;
                entry.RegistryConfidence = result.Confidence;
                entry.RegistrySource = result.Url;
                // CheckedAt must match the exact pattern given. A string that does not match
                // stores null instead of failing.
                entry.RegistryCheckedAt = System.DateTime.TryParseExact(
                    result.CheckedAt,
                    "yyyy-MM-dd HH:mm:ss",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeLocal,
                    out var checkedAt) ? checkedAt : null;
                entry.ModifiedAt = System.DateTime.Now;
                updated++;
            }
        }

        if (updated > 0)
        {
            Save(entries);
        }

        return updated;
    }

    public static bool MergeRegistryResult(DomainResult result)
    {
        var entries = Load();
        string domain = Normalize(result.Domain);
        var entry = entries.FirstOrDefault(x => x.Domain.Equals(domain, System.StringComparison.OrdinalIgnoreCase));
        // The return value tells the caller whether a new entry was added.
        bool created = entry is null;

        if (entry is null)
        {
            entry = new PortfolioDomain { Domain = domain };
        }

        if (created)
        {
            entries.Add(entry);
        }

        // Unlike UpdateKnownResults, this method writes any status, whatever it is.
        entry.RegistryStatus = result.Status;
        entry.RegistryConfidence = result.Confidence;
        entry.RegistrySource = result.Url;
        entry.RegistryCheckedAt = System.DateTime.TryParseExact(
            result.CheckedAt,
            "yyyy-MM-dd HH:mm:ss",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeLocal,
            out var checkedAt) ? checkedAt : null;
        entry.ModifiedAt = System.DateTime.Now;

        // The file is always saved, even if the values written here equal the old ones.
        Save(entries);
        return created;
    }
}
