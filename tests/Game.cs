using UnityEngine;
using Xunit;

// The engine is one a process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as Program does and runs its frames.
public static class Game
{
    static readonly string prefs = Path.GetTempFileName();
    public static readonly StringWriter log = new StringWriter();

    static Game() { Console.SetError(TextWriter.Synchronized(log)); }

    public static feud Start(string settings)
    {
        File.WriteAllText(prefs, settings);
        Environment.SetEnvironmentVariable("PLAYERPREFS", prefs);
        Program.Load();
        Engine.Step();
        return Program.game;
    }

    public static bool AnswerShown => GameObject.Find("Answer") != null;

    public static void Until(Func<bool> condition, double seconds = 30)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition() && DateTime.Now < end)
        {
            Engine.Step();
            Thread.Sleep(10);
        }
        Assert.True(condition(), "timed out");
    }

    public static string[] Board(feud game) =>
        Enumerable.Range(0, game.numberOfAnswers).Select(i => game.topAnswers[i] + " " + game.topScores[i]).ToArray();
}
