using System.Net;
using System.Text;
using System.Text.Json;

namespace CyroRen.Tests;

public class OllamaKeywordClientTests
{
    static readonly KeywordDiscoveryEngine.Settings Settings = new("reformas de cocina", "", "", "", "Equilibrado", 20, false, false);

    /// <summary>
    /// Plays the local Ollama server for one request with a crafted answer.
    /// </summary>
    static async Task<T> Serve<T>(int status, object answer, Func<Task<T>> call)
    {
        using var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:11434/");
        listener.Start();
        // The reply runs only once a request arrives. Disposing the listener after the call ends
        // the wait when no request was made.
        _ = listener.GetContextAsync().ContinueWith(t =>
        {
            var response = t.Result.Response;
            response.StatusCode = status;
            response.OutputStream.Write(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer)));
            response.Close();
        }, TaskContinuationOptions.OnlyOnRanToCompletion);
        return await call();
    }

    /// <summary>
    /// The generate answer carries the model's JSON as a string in "response", so the keywords are
    /// serialized twice.
    /// </summary>
    static object Generated(object modelJson) => new { response = JsonSerializer.Serialize(modelJson), done = true };

    [Fact]
    public async Task ListModelsAsync_KeepsNamedModelsOnce()
    {
        // Duplicates, empty or non-string names, entries without a name and bare strings are
        // dropped, and the first-seen order is kept.
        var models = new object[] { new { name = "llama3.2" }, new { name = "llama3.2" }, new { name = "" }, new { name = 5 }, new { size = 1 }, "qwen", new { name = "qwen2.5" } };
        Assert.Equal(["llama3.2", "qwen2.5"], await Serve(200, new { models }, () => OllamaKeywordClient.ListModelsAsync(default)));
        // An answer without a models list gives an empty list rather than an error.
        Assert.Empty(await Serve(200, new { error = "sin modelos" }, () => OllamaKeywordClient.ListModelsAsync(default)));
    }

    [Fact]
    public async Task GenerateAsync_CleansTheModelsKeywords()
    {
        // The client collapses and trims spaces and drops a repeat that differs only in case,
        // keeping the first. It also drops URLs, two-letter keywords and non-objects. An unknown
        // intent becomes "Exploración", and an empty reason gets the default warning text.
        var keywords = new object[]
        {
            new { keyword = "  Reformas   de cocina ", intent = "Compra", reason = "  Interés   comercial " },
            new { keyword = "reformas DE cocina", intent = "Servicio", reason = "Repetida" },
            new { keyword = "http://reformas.es", intent = "Compra", reason = "" },
            new { keyword = "ab", intent = "Compra", reason = "" },
            7,
            new { keyword = "cocinas a medida", intent = "Otra", reason = "" }
        };
        // A model name with surrounding spaces is accepted.
        var result = await Serve(200, Generated(new { keywords }), () => OllamaKeywordClient.GenerateAsync(Settings, " llama3.2 ", default));
        Assert.Equal(
            [("Reformas de cocina", "Compra", "Interés comercial"), ("cocinas a medida", "Exploración", "Propuesta de un modelo local; revisar antes de utilizar.")],
            result.Select(x => (x.Keyword, x.Intent, x.Reason)));
        Assert.All(result, x => Assert.Equal("Ollama local", x.Origin));
    }

    [Fact]
    public async Task GenerateAsync_FailsOnErrorsBadAnswersAndShortModelNames()
    {
        // A non-success status and a JSON answer without "keywords" both raise
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Serve(404, new { error = "model not found" }, () => OllamaKeywordClient.GenerateAsync(Settings, "llama3.2", default)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Serve(200, Generated(new { items = Array.Empty<object>() }), () => OllamaKeywordClient.GenerateAsync(Settings, "llama3.2", default)));
        // No listener runs here: a request would fail with HttpRequestException instead.
        await Assert.ThrowsAsync<ArgumentException>(() => OllamaKeywordClient.GenerateAsync(Settings, " a ", default));
    }
}
