/*
 * Tests a local game driven as the console host drives it: Game.Start writes the settings and
 * loads the scene, Program.Type plays a line, and Engine.Step or Game.Until runs frames. Type is
 * called straight from the test thread here, not through the dispatcher, so its effects can be
 * asserted on the very next line. The question is drawn at random, so each test looks up the
 * expected board by game.question in boards.
 */
using UnityEngine;
using Xunit;

public class LocalGameTests
{
    // The boards that src/StreamingAssets/questions.txt gives: at least 10% of those surveyed,
    // the rounded share as points (halves to even), best first, tied answers in list order, each once.
    static readonly Dictionary<string, string> boards = new Dictionary<string, string>
    {
        ["Name something people bring to the beach"] = "TOWEL 32,SUNSCREEN 25,UMBRELLA 15,BOOK 10",
        ["Name an animal people keep as a pet"] = "DOG 40,CAT 40,FISH 12",
        ["Name a fruit that is yellow"] = "BANANA 52,LEMON 18,PINEAPPLE 12,MANGO 10",
        ["Name something you find in a kitchen"] = "FRIDGE 30,OVEN 25,SINK 20,KNIFE 15,TOASTER 10",
        ["Name a reason you might be late for work"] = "TRAFFIC 45,OVERSLEPT 35,ALARM 20",
        ["Name a colour of the rainbow"] = "RED 20,BLUE 18,GREEN 15,YELLOW 12,ORANGE 11,PURPLE 10",
        ["Name a sport played with a ball"] = "SOCCER 30,BASKETBALL 25,BASEBALL 20,TENNIS 15,GOLF 10",
    };

    [Fact]
    public void StartShowsTheNamesAndARoundOfALocalQuestionWithMusic()
    {
        feud game = Game.Start("p1Name=Alice\np2Name=Bob\n");
        // One frame runs every Start, after which the music is playing.
        Engine.Step();
        AudioSource music = game.GetComponent<AudioSource>();
        Assert.True(music.isPlaying);

        Game.Until(() => Game.AnswerShown);
        Assert.Equal("Alice", game.p1Name.text);
        Assert.Equal("Bob", game.p2Name.text);
        Assert.Equal(game.offQuestion.questions[game.questionID, 8], game.questionDisplay.text);
        Assert.Equal(boards[game.question], string.Join(",", Game.Board(game)));
        Assert.Equal("Alice enter your answer (or type #answer into the chat)", game.answer_info.text);
        Assert.False(music.isPlaying);
        Assert.Equal(1f, music.volume);
    }

    [Fact]
    public void EveryQuestionsBoardKeepsTheRules()
    {
        HashSet<string> seen = new HashSet<string>();
        feud game = Game.Start("");
        Engine.Step();
        // Questions are drawn at random, so rounds repeat until all seven boards have been seen,
        // up to 300 rounds.
        for (int round = 0; round < 300 && seen.Count < boards.Count; round++)
        {
            Assert.Equal(boards[game.question], string.Join(",", Game.Board(game)));
            seen.Add(game.question);
            Program.Type("/quit");
            Engine.Step();
            // The first Step replaces the game, as QuitStartsAFreshGame shows; the second runs the
            // new scene's Start methods before its board is read.
            Engine.Step();
            game = Program.game;
        }
        Assert.Equal(boards.Count, seen.Count);
    }

    [Fact]
    public void AnswersScoreAndMissesStrikeUntilThreeStrikesRevealTheRest()
    {
        feud game = Game.Start("p1Name=Alice\n");
        Game.Until(() => Game.AnswerShown);
        // Leading and trailing spaces and lower case still match the answer.
        Program.Type("  " + game.topAnswers[1].ToLower() + " ");
        Assert.Equal(game.topAnswers[1], game.displayAnswers[1].text);
        Assert.Equal(game.topScores[1] + "", game.displayPoints[1].text);
        Assert.Equal(game.topScores[1], game.p1_score);
        Assert.Equal(game.topScores[1] + "", game.p1ScoreDisplay.text);
        // The audio stub logs to standard error, which Game.log captures.
        Assert.Contains("plays bell once", Game.log.ToString());

        Game.Until(() => Game.AnswerShown);
        Program.Type(game.topAnswers[1]);
        Assert.Equal("This answer was already found.", game.bottomText.text);
        Assert.Equal(game.topScores[1], game.p1_score);
        Assert.Equal(0, game.strikes);

        Program.Type("NOT ON THE BOARD");
        Assert.Equal(1, game.strikes);
        Assert.True(game.strikesGO[0].activeSelf);
        Assert.Contains("plays buzzer once", Game.log.ToString());
        Game.Until(() => Game.AnswerShown);
        Assert.False(game.strikesGO[0].activeSelf);

        // An empty line counts as a miss: together with "NOT ON THE BOARD" and "STILL NOT" it
        // makes the three strikes.
        Program.Type("");
        Game.Until(() => Game.AnswerShown);
        Program.Type("STILL NOT");
        Assert.Equal(3, game.strikes);
        // After the third strike the rest of the board is revealed one answer at a time: the first
        // slot is shown while the third is still empty and Next stays hidden.
        Game.Until(() => game.displayAnswers[0].text == game.topAnswers[0]);
        Assert.Equal(string.Empty, game.displayAnswers[2].text);
        Assert.False(game.nextButton.activeSelf);

        Game.Until(() => game.nextButton.activeSelf, 40);
        for (int i = 0; i < game.numberOfAnswers; i++)
        {
            Assert.Equal(game.topAnswers[i], game.displayAnswers[i].text);
        }
        Assert.False(Game.AnswerShown);

        Program.Type("/next");
        // A new round clears the strikes and the board but keeps the score.
        Game.Until(() => game.strikes == 0);
        Assert.Equal(string.Empty, game.displayAnswers[0].text);
        Assert.Equal(game.p1_score + "", game.p1ScoreDisplay.text);
    }

    [Fact]
    public void TwoPlayersTakeTurnsAndAllAnswersFoundEndTheRound()
    {
        feud game = Game.Start("twoPlayer=1\np1Name=Alice\np2Name=Bob\n");
        Game.Until(() => Game.AnswerShown);
        // With twoPlayer the second player starts, so Bob's highlight is lit and Alice's is not.
        Assert.Equal(game.highlightedColor, game.p2_background.GetComponent<UnityEngine.UI.Image>().color);
        Assert.Equal(game.normalColor, game.p1_background.GetComponent<UnityEngine.UI.Image>().color);
        Assert.Equal("Bob, it's your round.", game.bottomText.text);
        int total = game.topScores.Take(game.numberOfAnswers).Sum();
        // Bob answers every slot, from last to first, so he gets the whole total and the round
        // ends with all answers found.
        for (int i = game.numberOfAnswers - 1; i >= 0; i--)
        {
            Game.Until(() => Game.AnswerShown);
            Program.Type(game.topAnswers[i]);
        }
        Game.Until(() => game.nextButton.activeSelf);
        Assert.Equal("You guessed all the answers.", game.bottomText.text);
        Assert.Equal(total, game.p2_score);
        Assert.Equal(0, game.p1_score);

        Program.Type("/next");
        Game.Until(() => Game.AnswerShown);
        // After Next the turn passes to the first player.
        Assert.Equal("Alice, it's your round.", game.bottomText.text);
        Assert.Equal(game.highlightedColor, game.p1_background.GetComponent<UnityEngine.UI.Image>().color);
        Program.Type(game.topAnswers[0]);
        Assert.Equal(game.topScores[0], game.p1_score);
        Assert.Equal(total, game.p2_score);
    }

    [Fact]
    public void QuitStartsAFreshGame()
    {
        feud game = Game.Start("p1Name=Alice\n");
        Game.Until(() => Game.AnswerShown);
        Program.Type(game.topAnswers[0]);
        Assert.NotEqual(0, game.p1_score);

        Program.Type("/quit");
        // One frame after /quit a new game exists; its score is back to 0, and the names come from
        // PlayerPrefs again.
        Engine.Step();
        Assert.NotSame(game, Program.game);
        Game.Until(() => Game.AnswerShown);
        Assert.Equal(0, Program.game.p1_score);
        Assert.Equal("0", Program.game.p1ScoreDisplay.text);
        Assert.Equal("Alice", Program.game.p1Name.text);
    }
}
