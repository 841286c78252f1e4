/*
 * End-to-end tests of chat play: a real ngircd process is the server, each Viewer is a plain IRC
 * client in a streamer's channel, and Game.Start runs the game with PlayerPrefs text whose
 * twitchName sends its TwitchIRC to the same channel. The fixture sets FEUD_IRC_SERVER before any
 * game is built and returns only after a probe viewer has joined, so each test starts with a
 * server that accepts clients. Tests wait with Game.Until, which runs frames while it polls,
 * because the game moves on only when a frame runs.
 */
using System.Diagnostics;
using System.Net.Sockets;
using Xunit;

// The chat server stand-in: ngircd with stubs/ngircd.conf, started and stopped by the tests.
public sealed class ChatServer : IDisposable
{
    /// <summary>
    /// -n keeps ngircd in the foreground, so the Process handle is the server itself and Kill in
    /// Dispose stops it.
    /// </summary>
    readonly Process process = Process.Start("ngircd", $"-n -f {Game.Root}/stubs/ngircd.conf");

    public ChatServer()
    {
        Environment.SetEnvironmentVariable("FEUD_IRC_SERVER", "127.0.0.1");
        new Viewer("probe", "#probe").Dispose();
    }

    public void Dispose() { process.Kill(); process.WaitForExit(); }
}

// A viewer in the streamer's channel, as a plain IRC client.
public sealed class Viewer : IDisposable
{
    readonly TcpClient client;
    readonly StreamWriter writer;
    readonly string channel;
    readonly List<string> lines = new List<string>();

    public Viewer(string nick, string channel)
    {
        this.channel = channel;
        DateTime end = DateTime.Now.AddSeconds(10);
        while (true)
        {
            // Retried every 100 ms while the server starts; once the 10 seconds are up, the when
            // filter lets the SocketException through.
            try { client = new TcpClient("127.0.0.1", 6667); break; }
            catch (SocketException) when (DateTime.Now < end) { Thread.Sleep(100); }
        }
        writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
        StreamReader reader = new StreamReader(client.GetStream());
        new Thread(() =>
        {
            try
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    lock (lines) lines.Add(line);
                }
            }
            catch (Exception) { } // closed by Dispose
        }) { IsBackground = true }.Start();
        // One write sends all four commands; 366 is the numeric that ends the names list after a
        // JOIN, so the viewer is in the channel when the constructor returns.
        writer.WriteLine($"PASS oauth:feudlocal\r\nNICK {nick}\r\nUSER {nick} 8 * :{nick}\r\nJOIN {channel}");
        Game.Until(() => Saw(" 366 ") > 0, 10);
    }

    public int Saw(string text) { lock (lines) return lines.Count(l => l.Contains(text)); }

    public void Say(string message) { writer.WriteLine($"PRIVMSG {channel} :{message}"); }

    public void Dispose() { client.Close(); }
}

public class ChatTests : IClassFixture<ChatServer>
{
    [Fact]
    public void ViewersVoteInChatAndTheBoardIsBuiltFromTheirVotes()
    {
        Viewer[] viewers = Enumerable.Range(1, 4).Select(i => new Viewer("voter" + i, "#streamer1")).ToArray();
        feud game = Game.Start("twitchVote=1\nvotingTime=3\nstreamDelay=1\ntwitchName=Streamer1\ntwitchOauth=oauth:feudlocal\n");
        // Nobody votes in the first period, so voting opens again.
        Game.Until(() => viewers[0].Saw("VOTING OPEN: \"" + game.question) >= 2, 20);
        string[] votes = { "#vote big dog", "#vote BigDog", "#vote cat", "#vote mouse" };
        for (int i = 0; i < 4; i++)
        {
            viewers[i].Say(votes[i]);
            if (i == 0)
            {
                viewers[0].Say("#vote cat");
            }
            // Each vote must register before the next is sent; after voter1's second vote,
            // users.Count must still be 1.
            Game.Until(() => game.users.Count == i + 1, 5);
        }
        Game.Until(() => game.bottomText.text.StartsWith("We surveyed"), 20);
        Assert.Equal("We surveyed 4 of your Twitch viewers and asked them...", game.bottomText.text);
        // Four voters count, one vote each: "big dog" and "BigDog" both become BIGDOG, so 2 of 4
        // gives 50, and cat and mouse get 1 of 4, 25 each; voter1's later "#vote cat" is not
        // counted.
        Assert.Equal(new[] { "BIGDOG 50", "CAT 25", "MOUSE 25" }, Game.Board(game));
        Assert.True(viewers[3].Saw("Vote is over.") > 0);
        foreach (Viewer v in viewers) v.Dispose();
    }

    [Fact]
    public void OnlyThePlayerWhoseTurnItIsAnswersFromChatWhileTheAnswerBoxIsShown()
    {
        using Viewer player = new Viewer("alice", "#streamer2"), other = new Viewer("bob", "#streamer2");
        feud game = Game.Start("p1Name=ALICE\ntwitchName=streamer2\ntwitchOauth=oauth:feudlocal\n");
        Game.Until(() => Game.AnswerShown);
        // bob is not the named player, so his correct guess must not reveal answer 1; waiting for
        // his line in the log makes the later check meaningful.
        other.Say("#answer " + game.topAnswers[1].ToLower());
        Game.Until(() => Game.log.ToString().Contains(" bob = "), 5);
        player.Say("#answer " + game.topAnswers[0].ToLower());
        Game.Until(() => game.answersFound[0], 5);
        Assert.Equal(game.topAnswers[0], game.displayAnswers[0].text);
        Assert.Equal(game.topScores[0], game.p1_score);
        Assert.False(game.answersFound[1]);
        // A guess during the reveal, with the answer box hidden, is not taken.
        player.Say("#answer nothing");
        Game.Until(() => Game.log.ToString().Contains("#answer nothing alice"), 5);
        Game.Until(() => Game.AnswerShown);
        Assert.Equal(0, game.strikes);
    }

    [Fact]
    public void TalliesOfAnOnlineQuestionGoBackToTheSurveyServer()
    {
        using SurveyServer server = new SurveyServer("Name a pet\tDOG\t3\n");
        using Viewer first = new Viewer("carol", "#streamer3"), second = new Viewer("dave", "#streamer3");
        feud game = Game.Start("onlineQuestion=1\ntwitchVote=1\nvotingTime=3\nstreamDelay=1\ntwitchName=streamer3\ntwitchOauth=oauth:feudlocal\n");
        Game.Until(() => first.Saw("VOTING OPEN: \"Name a pet\"") > 0, 20);
        first.Say("#vote dog");
        second.Say("#vote fish");
        Game.Until(() => game.bottomText.text.StartsWith("We surveyed"), 20);
        // DOG starts at 3 from the server's file and gains carol's vote, and FISH gets dave's; six
        // empty slots follow, then the 5 surveyed.
        Assert.Equal("DOG 4\nFISH 1\n\n\n\n\n\n\n5", server.Get("?answer=0"));
    }
}
