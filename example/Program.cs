/*
 * Runs the keyword-to-domain pipeline from the command line. It discovers keywords for a topic
 * with the built-in engine, or with a local Ollama model when one is named. It prints a summary of
 * the keywords and shows classic and creative domain proposals. It then adds the classic proposals
 * to the saved portfolio and writes an HTML report next to it. Any of the expected request or
 * argument errors ends the run with exit code 1.
 */
using CyroRen;

// Usage: dotnet run --project example -- "reformas de cocina" [--ollama MODEL]
var ollama = Array.IndexOf(args, "--ollama");
var model = ollama >= 0 && ollama + 1 < args.Length ? args[ollama + 1] : null;
// The topic is every argument except "--ollama" and the one after it; for example, reformas
// --ollama llama3 cocina gives model llama3 and topic "reformas cocina".
var topic = string.Join(" ", args.Where((_, i) => ollama < 0 || (i != ollama && i != ollama + 1)));

Localization.Initialize();
var settings = new KeywordDiscoveryEngine.Settings(topic, "", "", "", "Equilibrado", 40, true, false);
List<KeywordDiscoveryEngine.Suggestion> suggestions;
try
{
    if (model is null)
    {
        suggestions = KeywordDiscoveryEngine.Generate(settings);
    }
    else
    {
        var models = await OllamaKeywordClient.ListModelsAsync(CancellationToken.None);
        Console.WriteLine("Modelos instalados en Ollama: " + (models.Count > 0 ? string.Join(", ", models) : "ninguno"));
        suggestions = await OllamaKeywordClient.GenerateAsync(settings, model, CancellationToken.None);
    }
}
catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or HttpRequestException or TaskCanceledException)
{
    Console.Error.WriteLine(ex.Message);
    return 1;
}

// Discovery returns no search figures, so every row is marked as having no search volume.
var rows = suggestions.Select(s => new KeywordRow { Keyword = s.Keyword, HasSearchVolume = false }).ToList();
Console.WriteLine($"Keywords descubiertas ({rows.Count}): " + string.Join(", ", rows.Take(10).Select(r => r.Keyword)) + (rows.Count > 10 ? "…" : ""));
Console.WriteLine(KeywordResearch.Summary(rows));

var classic = KeywordResearch.Propose(rows, "", "es,com");
Console.WriteLine($"\nPropuestas clásicas ({classic.Count}):");
foreach (var idea in classic.Take(15)) Console.WriteLine($"  {idea.Score,3}  {idea.Domain}");

var creative = CreativeDomainGenerator.Generate(rows, new CreativeDomainGenerator.Settings("", "Equilibrado", "es,com", "", "", 30));
Console.WriteLine($"\nIdeas creativas ({creative.Count}):");
foreach (var idea in creative.Take(15)) Console.WriteLine($"  {idea.Score,3}  {idea.Domain}  ({idea.Type})");

// Only the classic proposals go to the portfolio, and the count covers only names it did not
// already hold.
var added = PortfolioStore.MergeIdeas(classic);
Console.WriteLine($"\nCartera: {added} dominios nuevos añadidos en {PortfolioStore.FilePath}");
var report = Path.Combine(PortfolioStore.DirectoryPath, "informe-cartera.html");
File.WriteAllText(report, PortfolioReport.Create(PortfolioStore.Load()));
Console.WriteLine("Informe HTML: " + report);
return 0;
