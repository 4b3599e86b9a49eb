// Stand-in for the local Ollama server, which does not run on these machines: it is not the real
// server and holds no language model. It answers the two calls OllamaKeywordClient makes.
// Usage: dotnet run --project stubs/Ollama -- MODEL [MODEL ...]
// GET /api/tags lists the models named on the command line as installed. POST /api/generate
// builds keyword suggestions from the prompt itself (Tema, Relacionadas, Público, Mercado, the
// intents it names and its Máximo) and returns them as a JSON string in "response".
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

var models = args.Where(a => a.Trim().Length > 0).Distinct().ToArray();
using var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:11434/");
listener.Start();
Console.WriteLine("Ollama (sustituto) escuchando en http://127.0.0.1:11434/ · modelos: " + (models.Length > 0 ? string.Join(", ", models) : "ninguno"));
while (true)
{
    var context = await listener.GetContextAsync();
    var path = context.Request.Url?.AbsolutePath ?? "";
    try
    {
        if (context.Request.HttpMethod == "GET" && path == "/api/tags")
        {
            Reply(context, 200, new { models = models.Select(name => new { name }) });
        }
        else if (context.Request.HttpMethod == "POST" && path == "/api/generate")
        {
            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            using var body = JsonDocument.Parse(await reader.ReadToEndAsync());
            var model = body.RootElement.TryGetProperty("model", out var m) ? m.GetString() ?? "" : "";
            var prompt = body.RootElement.TryGetProperty("prompt", out var p) ? p.GetString() ?? "" : "";
            if (!models.Contains(model))
                Reply(context, 404, new { error = $"model '{model}' not found" });
            else
                Reply(context, 200, new { model, response = JsonSerializer.Serialize(new { keywords = Keywords(prompt) }), done = true });
        }
        else
        {
            Reply(context, 404, new { error = "not found" });
        }
    }
    catch (JsonException ex)
    {
        Reply(context, 400, new { error = ex.Message });
    }
}

static void Reply(HttpListenerContext context, int status, object payload)
{
    var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(payload));
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json; charset=utf-8";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

// The text after "Label:" up to the ". " that opens the next "Label:", or the final dot.
static string Field(string prompt, string label) =>
    Regex.Match(prompt, Regex.Escape(label) + @":\s*(.*?)\.(?=\s+\p{Lu}\p{L}*:|\s*$)") is { Success: true } m ? m.Groups[1].Value.Trim() : "";

static List<object> Keywords(string prompt)
{
    var topic = Field(prompt, "Tema");
    var audience = Field(prompt, "Público");
    var market = Field(prompt, "Mercado");
    var maximum = int.TryParse(Regex.Match(prompt, @"Máximo\s+(\d+)").Groups[1].Value, out var n) ? n : 10;
    var intents = Regex.Match(prompt, "\"intent\"\\s*:\\s*\"([^\"]*)\"").Groups[1].Value.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (intents.Length == 0) intents = ["Principal"];
    var themes = new[] { topic }.Concat(Field(prompt, "Relacionadas").Split([',', ';'], StringSplitOptions.TrimEntries))
        .Where(t => t.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase);
    var result = new List<object>();
    foreach (var theme in themes)
    foreach (var intent in intents)
    {
        var keyword = intent switch
        {
            "Principal" => theme,
            "Compra" => "precio de " + theme,
            "Servicio" => audience.Length > 0 ? theme + " para " + audience : "contratar " + theme,
            "Información" => "guía de " + theme,
            "Local" => market.Length > 0 ? theme + " en " + market : theme + " cerca de mí",
            "Comparación" => "mejores " + theme,
            _ => theme + " " + intent.ToLowerInvariant()
        };
        result.Add(new { keyword, intent, reason = $"Sugerencia de intención {intent.ToLowerInvariant()} a partir de «{theme}»." });
        if (result.Count >= maximum) return result;
    }
    return result;
}
