using UnityEngine;
using Xunit;

// There is one engine per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as Program does and runs its frames.
public static class Game
{
    static readonly string prefs = Path.GetTempFileName();
    public static readonly StringWriter log = new StringWriter();

    static Game() { Console.SetError(TextWriter.Synchronized(log)); }

    public static feud Start(string settings)
    {
        log.GetStringBuilder().Clear();
        File.WriteAllText(prefs, settings);
        Environment.SetEnvironmentVariable("PLAYERPREFS", prefs);
        Program.Load();
        return Program.game;
    }

    public static bool AnswerShown => GameObject.Find("Answer") != null;

    public static void Until(Func<bool> condition, double seconds = 30)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        do
        {
            Engine.Step();
            Thread.Sleep(10);
        }
        while (!condition() && DateTime.Now < end);
        Assert.True(condition(), "timed out");
    }

    // The repository's folder, found from the tests' output folder.
    public static string Root => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    public static string[] Board(feud game) =>
        Enumerable.Range(0, game.numberOfAnswers).Select(i => game.topAnswers[i] + " " + game.topScores[i]).ToArray();
}
