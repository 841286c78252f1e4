/*
 * Builds the game's one scene in code and runs it as a console program. Main registers BuildScene
 * as scene 0 and loads it, starts a background thread that reads standard input, then hands its
 * own thread to the endless frame loop. The reader thread never touches the game: each line is
 * queued to UnityMainThreadDispatcher and runs as Type in a later frame's Update. BuildScene puts
 * the audio source, question loader, IRC client, game and dispatcher on one root object, then
 * fills the game's fields with the text, highlight, board and strike objects it creates.
 */
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

// The host's part: registers the game's scene as scene 0, loads it, runs the frame loop and
// routes standard input to the UI. The scene is built in code, as the editor would have laid it.
public static class Program {

    /// <summary>
    /// Reassigned by every BuildScene, so after a reload callers must read it again; the tests do
    /// this after /quit.
    /// </summary>
    public static feud game;

    public static void Main()
    {
        Load();
        // Console.ReadLine blocks, so it cannot run on the frame loop's thread; as a background
        // thread it does not keep the process alive.
        new Thread(ReadInput) { IsBackground = true }.Start();
        Engine.Run();
    }

    public static void Load()
    {
        // Must be registered before LoadLevel, which calls scenes[index]; the tests call Load
        // again to start a fresh game.
        Engine.scenes[0] = BuildScene;
        Application.LoadLevel(0);
    }

    // "/next" clicks Next when it is shown, "/quit" clicks Quit, and any other line is typed into
    // the answer box and submitted when the answer box is shown.
    public static void Type(String line)
    {
        if (line == "/next")
        {
            if (game.nextButton.activeInHierarchy)
            {
                game.next_Button();
            }
        }
        else if (line == "/quit")
        {
            game.quit();
        }
        else if (GameObject.Find("Answer") != null)
        {
            game.answerInput.text = line;
            game.answerButton();
        }
    }

    static void ReadInput()
    {
        String line;
        while ((line = Console.ReadLine()) != null)
        {
            // The lambda needs its own copy: line is one variable reassigned on each pass, so
            // capturing it would run Type with a later line, or with null.
            String typed = line;
            UnityMainThreadDispatcher.Enqueue(() => Type(typed));
        }
        // At end of input the exit is queued behind the lines already read, so all of them are
        // handled first.
        UnityMainThreadDispatcher.Enqueue(() => Environment.Exit(0));
    }

    static GameObject Thing(String name, GameObject parent = null)
    {
        GameObject g = new GameObject(name);
        if (parent != null)
        {
            g.transform.SetParent(parent.transform);
        }
        return g;
    }

    static TextMeshProUGUI Text(String name, String text = "", GameObject parent = null)
    {
        TextMeshProUGUI t = Thing(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static void BuildScene()
    {
        GameObject root = Thing("Game");
        root.AddComponent<AudioSource>().clip = new AudioClip { name = "music" };
        root.AddComponent<offlineQuestions>();
        TwitchIRC twitchIRC = root.AddComponent<TwitchIRC>();
        // ?? keeps the component's default when the variable is unset; TwitchIRC reads server in
        // its Start, which runs on the first frame after this build.
        twitchIRC.server = Environment.GetEnvironmentVariable("FEUD_IRC_SERVER") ?? twitchIRC.server;
        game = root.AddComponent<feud>();
        game.masterServer = Environment.GetEnvironmentVariable("FEUD_MASTER_SERVER") ?? game.masterServer;
        game.surveyURL = Environment.GetEnvironmentVariable("FEUD_SURVEY_URL") ?? game.surveyURL;
        root.AddComponent<UnityMainThreadDispatcher>();

        GameObject answer = Thing("Answer");
        game.answer_info = Text("Answer info", "", answer);
        game.answerInput = Text("Answer box", "", answer);
        GameObject vote = Thing("Vote");
        Text("Vote_Q", "", vote);
        Text("Vote_info", "", vote);
        Text("Vote_How", "Vote by typing \"#vote [Your Response]\" in the chat.", vote);

        game.p1Name = Text("Player 1", "Player 1");
        game.p2Name = Text("Player 2", "Player 2");
        game.p1ScoreDisplay = Text("Player 1 score", "0");
        game.p2ScoreDisplay = Text("Player 2 score", "0");
        game.p1_background = Thing("Player 1 highlight");
        game.p1_background.AddComponent<Image>();
        game.p2_background = Thing("Player 2 highlight");
        game.p2_background.AddComponent<Image>();
        game.questionDisplay = Text("Question");
        game.bottomText = Text("Host");

        game.displayNumbers = new GameObject[8];
        game.pointsBackground = new GameObject[8];
        game.displayAnswers = new TextMeshProUGUI[8];
        game.displayPoints = new TextMeshProUGUI[8];
        for (int i = 0; i < 8; i++)
        {
            game.displayNumbers[i] = Thing("Number " + (i + 1));
            game.pointsBackground[i] = Thing("Points background " + (i + 1));
            game.displayAnswers[i] = Text("Answer " + (i + 1));
            game.displayPoints[i] = Text("Points " + (i + 1));
        }
        game.strikesGO = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            game.strikesGO[i] = Thing("Strike " + (i + 1));
            game.strikesGO[i].SetActive(false);
        }
        game.nextButton = Thing("Next");

        game.normalColor = new Color(0.1f, 0.2f, 0.6f);
        game.highlightedColor = new Color(1f, 0.8f, 0.1f);
        game.buzzer = new AudioClip { name = "buzzer" };
        game.rightBell = new AudioClip { name = "bell" };
        game.fillerText = new string[] { "Good luck!", "Let's see what the survey says.", "Think like the audience." };
    }
}
