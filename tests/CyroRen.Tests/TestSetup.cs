using System.Runtime.CompilerServices;

// The portfolio file, the language preference and the Ollama port are shared state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyroRen.Tests;

static class TestSetup
{
    /// <summary>
    /// LocalApplicationData follows XDG_DATA_HOME on Linux, so the tests never touch the user's
    /// real CyroRen folder.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryDataFolder() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("cyroren-tests-").FullName);
}
