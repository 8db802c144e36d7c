using System;
using System.IO;

/// <summary>
/// A persistent data folder of the test's own, empty at first.
/// </summary>
public static class TestFolder
{
    public static string New()
    {
        var path = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
