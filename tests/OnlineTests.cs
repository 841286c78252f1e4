/*
 * Integration tests for where the game's question comes from. SurveyServer writes the given
 * tab-separated questions to a temp file, runs the survey server project on a free loopback port,
 * polls until it answers, then sets environment variables naming it; disposing kills the process
 * tree. The first test seeds extra votes and checks the board, and the second leaves no server
 * reachable and checks the fallback to local questions.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The survey server stand-in, run on this machine as the README starts it.
public sealed class SurveyServer : IDisposable
{
    readonly Process process;
    public readonly string url;
    static readonly HttpClient http = new HttpClient();

    public SurveyServer(string questions)
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, questions);
        // Binding port 0 lets the system choose a free port, which is released again so the server
        // can take it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = "http://127.0.0.1:" + port + "/twitchFeud/get.php";
        process = Process.Start(new ProcessStartInfo("dotnet", $"run --project {Game.Root}/stubs/SurveyServer -- {port} {file}") { RedirectStandardOutput = true });
        DateTime end = DateTime.Now.AddSeconds(120);
        // Get returns null until the server replies; polling every 200 ms gives up after two
        // minutes without failing.
        while (Get("?question") == null && DateTime.Now < end)
        {
            Thread.Sleep(200);
        }
        Environment.SetEnvironmentVariable("FEUD_MASTER_SERVER", "127.0.0.1");
        Environment.SetEnvironmentVariable("FEUD_SURVEY_URL", url);
    }

    public string Get(string query)
    {
        try { return http.GetStringAsync(url + query).Result; }
        catch (AggregateException) { return null; }
    }

    /// <summary>
    /// Kill(true) ends the whole tree, including the app that dotnet run starts.
    /// </summary>
    public void Dispose() { process.Kill(true); }
}

public class OnlineTests
{
    [Fact]
    public void TheQuestionAndItsTalliesComeFromTheSurveyServer()
    {
        using SurveyServer server = new SurveyServer("Name something in a park\tTREE\t10\tBENCH\t5\n");
        server.Get("?add=0&votes=20&answer=SWING&version=0");
        feud game = Game.Start("onlineQuestion=1\n");
        Game.Until(() => game.bottomText.text.StartsWith("We surveyed"));
        Assert.Equal("We surveyed 35 Twitch viewers and asked them..", game.bottomText.text);
        Assert.False(game.offlineQuestions);
        Assert.Equal("Name something in a park", game.questionDisplay.text);
        // The votes total 20 + 10 + 5 = 35, so SWING shows 20/35 ≈ 57, TREE 10/35 ≈ 29 and BENCH
        // 5/35 ≈ 14, ordered by votes.
        Assert.Equal(new[] { "SWING 57", "TREE 29", "BENCH 14" }, Game.Board(game));
    }

    [Fact]
    public void NoAnswerToThePingWithinFiveSecondsGivesLocalQuestions()
    {
        feud game = Game.Start("onlineQuestion=1\n");
        game.masterServer = "";
        float start = Time.time;
        Game.Until(() => Game.AnswerShown, 15);
        Assert.True(Time.time - start >= 5f);
        Assert.True(game.offlineQuestions);
        Assert.Equal(game.offQuestion.questions[game.questionID, 8], game.question);
        Assert.Contains("Cound not connect to database.  Using local questions.", Game.log.ToString());
    }
}
