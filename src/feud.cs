/*
 * Runs a survey-style guessing game in Unity. Each round picks a question, either from a web
 * survey service or from offlineQuestions (used when that setting is on or the server cannot be
 * reached), and gathers answers from Twitch chat votes or from stored answer counts. It then turns
 * the top answers into percentage scores and lets the current player guess them. Start reads
 * settings from PlayerPrefs and launches StartVote, and chat routes "#vote" and "#answer" lines
 * onto the main thread into vote and answer. answer reveals a hit or adds a strike, and
 * answerDeley or ShowAllAnswers then reopens the answer box or waits on waitToGo, which
 * next_Button clears, before starting StartVote again.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

/// <summary>
/// Start fetches the AudioSource, TwitchIRC and offlineQuestions from this same object, and finds
/// the "Answer", "Vote", "Vote_Q", "Vote_info" and "Vote_How" UI objects by name.
/// </summary>
public class feud : MonoBehaviour {


    /// <summary>
    /// Sent with each answer uploaded to the survey service at the end of chat voting.
    /// </summary>
    public int VERSION;

    /// <summary>
    /// Only pinged, to decide within five seconds whether online questions can be used this round.
    /// </summary>
    public String masterServer = "203.0.113.10";
    /// <summary>
    /// Base for the "?question", "?answer=" and "?add=" requests made in StartVote.
    /// </summary>
    public String surveyURL = "http://survey.example/twitchFeud/get.php";

    private TwitchIRC twitchIRC;
    public offlineQuestions offQuestion;

    /// <summary>
    /// Names that have voted this round. vote checks it to allow one vote per user, and with chat
    /// voting its Count is the voter total used for scoring.
    /// </summary>
    public List<string> users = new List<string>();

    public String player1 = "";
    public String player2 = "";
    public String question = "";
    public int p1_score = 0;
    public int p2_score = 0;
    public int strikes = 0;

    public String lastVoter = "N/A";

    public int ignoreCutoff = 0;
    /// <summary>
    /// Row index into offQuestion's arrays when offline, or the ID from the first line of the
    /// server reply when online. It is sent back with the answer and upload requests.
    /// </summary>
    public int questionID = 0;

    public GameObject p1_background;
    public GameObject p2_background;

    public GameObject nextButton;

    public Color normalColor;
    public Color highlightedColor;

    public GameObject[] displayNumbers;

    public GameObject[] pointsBackground;

    public TextMeshProUGUI[] displayAnswers;
    public TextMeshProUGUI[] displayPoints;

    /// <summary>
    /// Board slots, filled by StartVote in descending score order. numberOfAnswers is how many of
    /// the 8 slots are used this round, and answer, answerDeley and ShowAllAnswers look only at
    /// that many.
    /// </summary>
    public String[] topAnswers = new String[8];
    public int[] topScores = new int[8];
    public int numberOfAnswers = 8;

    public TextMeshProUGUI answerInput;

    /// <summary>
    /// Parallel with votes: votes[i] is the count for answers[i].
    /// </summary>
    public List<String> answers = new List<String>();
    public List<int> votes = new List<int>();

    /// <summary>
    /// Marks which board slots are revealed; StartVote replaces it with a fresh array each round.
    /// </summary>
    public bool[] answersFound = new bool[8];

    public TextMeshProUGUI p1ScoreDisplay;
    public TextMeshProUGUI p2ScoreDisplay;

    public TextMeshProUGUI questionDisplay;

    public TextMeshProUGUI p1Name;
    public TextMeshProUGUI p2Name;

    public TextMeshProUGUI answer_info;

    public TextMeshProUGUI bottomText;

    public GameObject[] strikesGO;

    /// <summary>
    /// answerDeley shows one random entry on bottomText when it finishes.
    /// </summary>
    public string[] fillerText;

    public bool twoPlayers = false;
    /// <summary>
    /// True from the start of voting until the stream-delay countdown ends. Queued chat votes are
    /// counted only while it is set.
    /// </summary>
    public bool votingOpen = false;
    /// <summary>
    /// Flipped at the start of each round in two-player mode, and forced true in single-player
    /// mode.
    /// </summary>
    public bool player1Turn = true;
    /// <summary>
    /// StartVote also sets this when the ping fails, so every later round uses local questions.
    /// </summary>
    public bool offlineQuestions = false;
    public bool allowTwitchVoting;
    /// <summary>
    /// Set true when a round is ready. next_Button clears it, and the end-of-round coroutines poll
    /// it every 0.1 s before starting the next StartVote.
    /// </summary>
    public bool waitToGo = false;

    /// <summary>
    /// Seconds of extra voting after the main countdown, to cover stream delay. Both this and
    /// votingTime are forced to 0 when chat voting is off.
    /// </summary>
    public int syncDely = 0;
    public int votingTime = 0;

    GameObject vote_holder;
    GameObject answer_Holder;

    public AudioClip buzzer;
    public AudioClip rightBell;

    public float vol = 1f;


    private AudioSource _as;

    // Use this for initialization
    void Start () {
        // Settings are stored as ints where 1 means on. Any other value, including a missing key
        // (which GetInt reads as 0), means off; onlineQuestion is inverted into offlineQuestions.
        if(PlayerPrefs.GetInt("twoPlayer") == 1)
        {
            twoPlayers = true;
        }
        else
        {
            twoPlayers = false;
        }
        if (PlayerPrefs.GetInt("onlineQuestion") == 1)
        {
            offlineQuestions = false;
        }
        else
        {
            offlineQuestions = true;
        }
        if (PlayerPrefs.GetInt("twitchVote") == 1)
        {
            allowTwitchVoting = true;
        }
        else
        {
            allowTwitchVoting = false;
        }
        // An empty name, which is also what a missing key gives, leaves the name label unchanged
        // and makes messages say "Player 1" or "Player 2".
        player1 = PlayerPrefs.GetString("p1Name");
        player2 = PlayerPrefs.GetString("p2Name");


        votingTime = PlayerPrefs.GetInt("votingTime");
        syncDely = PlayerPrefs.GetInt("streamDelay");
        ignoreCutoff = PlayerPrefs.GetInt("ignore");

        _as = GetComponent<AudioSource>();
        twitchIRC = GetComponent<TwitchIRC>();
        offQuestion = GetComponent<offlineQuestions>();
        answer_Holder = GameObject.Find("Answer");
        // Kept hidden until StartVote finishes setting up a round. Its active state gates both
        // typed and chat answers.
        answer_Holder.SetActive(false);
        vote_holder = GameObject.Find("Vote");
        nextButton.SetActive(false);
        if(player1 != String.Empty)
        {
            p1Name.text = player1;
        }
        if (player2 != String.Empty)
        {
            p2Name.text = player2;
        }
        // Starts the first round.
        StartCoroutine(StartVote());
    }


    /// <summary>
    /// Called with each chat line and its sender. Lines containing "#vote" go to vote; "#answer"
    /// lines are taken only from the player whose turn it is, compared case-insensitively.
    /// </summary>
    public void chat (string message, string user)
    {
        if(message.Contains("#vote") && votingOpen)
        {
            // Votes are normalised by dropping the tag and all spaces and upper-casing, so "#vote
            // big dog" and "#vote BigDog" both count for "BIGDOG". StartVote reads and replaces
            // the vote lists on the main thread, so the vote is queued there too, and counted only
            // if voting is still open.
            UnityMainThreadDispatcher.Enqueue(() =>
            {
                if (votingOpen)
                {
                    vote(message.Replace("#vote",String.Empty).Replace(" ",String.Empty).ToUpper(),user);
                }
            });
        }
        else if (message.Contains("#answer"))
        {
            Debug.Log("#ANSWER "+message +" "+user + " = "+player2);
            if (player1Turn && String.Equals(player1, user, StringComparison.CurrentCultureIgnoreCase))
            {
                // answer() changes UI objects and starts coroutines, which Unity only allows on
                // the main thread, so it is queued through the dispatcher. Like the answer box, it
                // is taken only while the box is shown.
                UnityMainThreadDispatcher.Enqueue(() =>
                {
                    if (answer_Holder.activeInHierarchy)
                    {
                        answer(message.Replace("#answer", String.Empty).Replace(" ", String.Empty).ToUpper());
                    }
                });

            }
            else if ((!player1Turn) && String.Equals(player2, user, StringComparison.CurrentCultureIgnoreCase))
            {
                UnityMainThreadDispatcher.Enqueue(() =>
                {
                    if (answer_Holder.activeInHierarchy)
                    {
                        answer(message.Replace("#answer", String.Empty).Replace(" ", String.Empty).ToUpper());
                    }
                });
            }
        }
    }

    /// <summary>
    /// Records at most one vote per user per round, and a user already in users is ignored. The
    /// normalised message is matched exactly against answers: a match adds one to the parallel
    /// votes entry, otherwise a new answer starts at one. For example, votes "DOG", "CAT", "DOG"
    /// from three users give answers [DOG, CAT] with votes [2, 1].
    /// </summary>
    public void vote(string message, string user)
    {
        bool found = false;

        // This user comparison is case-sensitive, unlike the answer comparison in chat.
        foreach(String u in users)
        {
            if (u.Equals(user))
            {
                found = true;
            }
        }

        if (!found)
        {
            users.Add(user);

            int ind = 0;
            bool f = false;


            // On a miss the loop ends with ind equal to answers.Count, which is the position where
            // the new entry is added.
            foreach(String a in answers)
            {
                if (message.Equals(a))
                {
                    f = true;
                    break;
                }
                ind++;
            }

            if(f)
            {
                votes[ind] = votes[ind] + 1;
            }
            else
            {
                answers.Add(message);
                votes.Add(1);
            }
            lastVoter = user;
        }
        else
        {
            Debug.Log(user + " already voted.");
        }

        Debug.Log("VOTE: " + user + " says " + message);

    }

    /// <summary>
    /// Sends the typed answer down the same path as a chat answer.
    /// </summary>
    public void answerButton()
    {
        answer(answerInput.text);
    }
    /// <summary>
    /// Compares the message with each used board slot, trimmed and ignoring case. A first hit
    /// reveals the slot and adds its points to the current player; a repeated hit just reopens the
    /// answer box; a miss adds a strike. After a first hit or a miss, answerDeley continues after
    /// two seconds.
    /// </summary>
    public void answer(String message)
    {
        if (player1Turn)
        {
            if (player1 != String.Empty)
            {
                bottomText.text = player1 + " said \"" + message + "\"and the survay said...";
            }
            else
            {
                bottomText.text = "Player 1 said \"" + message + "\"and the survay said...";
            }
        }
        else
        {
            if (player2 != String.Empty)
            {
                bottomText.text = player2 + " said \"" + message + "\"and the survay said...";
            }
            else
            {
                bottomText.text = "Player 2 said \"" + message + "\"and the survay said...";
            }
        }
        int ind = 0;
        int ans = -1;
        // The loop does not stop at a match, so if two slots hold the same text the later one is
        // taken.
        for (; ind < numberOfAnswers; ind++)
        {
            if (String.Equals(message.Trim(), topAnswers[ind].Trim(), StringComparison.CurrentCultureIgnoreCase))
            {
                ans = ind;
                Debug.Log(message + " == " + topAnswers[ind]);
            }
            else
            {
                Debug.Log(message + " != " + topAnswers[ind]);
            }
        }

        // Hidden at once so that no second answer arrives during the two-second reveal;
        // answerDeley or the repeat branch below shows it again.
        answer_Holder.SetActive(false);

        if (ans != -1)
        {
            if (!answersFound[ans])
            {
                answersFound[ans] = true;

                displayNumbers[ans].SetActive(false);
                displayAnswers[ans].text = topAnswers[ans];
                // Points are the rounded percentages that StartVote computed for the slot.
                displayPoints[ans].text = topScores[ans] + String.Empty;
                pointsBackground[ans].SetActive(true);

                StartCoroutine(answerDeley(true));

                if (player1Turn)
                {
                    p1_score = p1_score + topScores[ans];
                    p1ScoreDisplay.text = "" + p1_score;
                }
                else
                {
                    p2_score = p2_score + topScores[ans];
                    p2ScoreDisplay.text = "" + p2_score;
                }

                _as.PlayOneShot(rightBell);
            }
            else
            {
                Debug.Log("Already found.");
                bottomText.text = "This answer was already found.";
                answerInput.text = String.Empty;
                answer_Holder.SetActive(true);
            }
        }
        else
        {
            _as.PlayOneShot(buzzer);
            // Counts misses this round. The matching strike image is shown here, and answerDeley
            // hides it again.
            strikes++;
            strikesGO[strikes - 1].SetActive(true);

            StartCoroutine(answerDeley(false));
        }
    }

    /// <summary>
    /// Waits two seconds of real time, so Time.timeScale does not affect it, then clears the input.
    /// After a hit it reopens the answer box, or, once every used slot is found, shows the next
    /// button and waits for it before a new round. After a miss it reopens the box until the third
    /// strike, then hands over to ShowAllAnswers.
    /// </summary>
    public IEnumerator answerDeley(bool right)
    {
        
        yield return new WaitForSecondsRealtime(2f);
        answerInput.text = String.Empty;
        if (right)
        {
            bool allfound = true;
            Debug.Log("number of answers  " + numberOfAnswers);
            for (int i = (numberOfAnswers-1); i >=0; i--)
            {
                if (!answersFound[i])
                {
                    allfound = false;
                }
            }
            if (allfound)
            {
                bottomText.text = "You guessed all the answers.";
                nextButton.SetActive(true);
                // waitToGo has been true since the end of StartVote, so this holds until
                // next_Button clears it.
                while(waitToGo)
                {
                    yield return new WaitForSecondsRealtime(0.1f);
                }
                StartCoroutine(StartVote());
            }
            else
            {
                answer_Holder.SetActive(true);
            }
        }
        else
        {
            // strikes is at least 1 here, because answer increments it before starting this
            // coroutine with false.
            strikesGO[strikes-1].SetActive(false);
            if (strikes < 3)
            {
                answer_Holder.SetActive(true);
            }
            else
            {
                //show all
                StartCoroutine(ShowAllAnswers());
            }
        }
        // Set on every path. A coroutine started above has already run to its first wait, so this
        // text replaces what it showed until it next writes bottomText.
        bottomText.text =  fillerText[UnityEngine.Random.Range(0, fillerText.Length)];
    }


    /// <summary>
    /// Reveals each slot still hidden, one every two seconds with a bell, and awards no points. It
    /// then shows the next button and waits on waitToGo before starting a new round, restarting the
    /// background audio first.
    /// </summary>
    public IEnumerator ShowAllAnswers()
    {
        _as.Play();
        bottomText.text = "Round over. Let's see the rest of the answers.";
        for (int i = 0; i < numberOfAnswers; i++)
        {

            if (!answersFound[i])
            {
                _as.PlayOneShot(rightBell);

                bottomText.text = "The number " + (i + 1) + " answer was...";

                displayNumbers[i].SetActive(false);
                displayAnswers[i].text = topAnswers[i];
                displayPoints[i].text = topScores[i] + String.Empty;
                pointsBackground[i].SetActive(true);
                yield return new WaitForSecondsRealtime(2f);
            }
        }
        nextButton.SetActive(true);
        bottomText.text = "Click the button to start a new round.";
        while (waitToGo)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        StartCoroutine(StartVote());
    }

    /// <summary>
    /// Lets whichever end-of-round coroutine is polling waitToGo go on to the next StartVote.
    /// </summary>
    public void next_Button()
    {
        waitToGo = false;
        nextButton.SetActive(false);
    }

    /// <summary>
    /// Sets up a whole round. It waits for offline questions to load and switches turns, then
    /// clears the vote lists and picks a question. Next it gathers answers from chat votes or from
    /// stored counts, ranks them onto the board, uploads chat votes and resets the board display.
    /// After three seconds it opens the answer box for the current player and sets waitToGo.
    /// </summary>
    public IEnumerator StartVote()
    {
        while (offQuestion.waitForLoading)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        if (!_as.isPlaying)
        {
            _as.Play();
        }

        if(twoPlayers)
        {
            // player1Turn starts true, so in two-player mode the first round goes to player 2.
            player1Turn = !player1Turn;
        }
        else
        {
            player1Turn = true;
        }
        int numberOfVoters = 0;

        // New lists are made rather than cleared. Votes queued from chat check votingOpen before
        // writing to them.
        users = new List<String>();
        answers = new List<String>();
        votes = new List<int>();

        int timer = 0;
        if (allowTwitchVoting)
        {
            timer = votingTime;
        }else
        {
            timer = 0;
            syncDely = 0;
        }
        
        vote_holder.SetActive(true);

        TextMeshProUGUI vote_q = GameObject.Find("Vote_Q").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI vote_info = GameObject.Find("Vote_info").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI vote_how = GameObject.Find("Vote_How").GetComponent<TextMeshProUGUI>();

        vote_q.text = "Loading next questions...";

        vote_how.enabled = true;

        votingOpen = true;

        lastVoter = "N/A";

        //choose and print question
        if (offlineQuestions)
        {
            int rand = UnityEngine.Random.Range(0, offQuestion.numberOfQuestionsLoaded);
            Debug.Log("RAND " + rand);
            // In the offline arrays, column 8 of a row is the question text, columns 0 to 7 are
            // its answers, and scores holds their counts in the same columns.
            question = offQuestion.questions[rand, 8];
            questionID = rand;
        }
        else
        {
            //test connection to web server.  If sucessful use web questions, if non use local questions
            Ping pingMasterServer = new Ping(masterServer);

            // Waits at most five seconds of game time for the ping to complete.
            float startTime = Time.time;
            while (!pingMasterServer.isDone && Time.time < startTime + 5f)
            {
                yield return new WaitForSecondsRealtime(0.1f);
            }

            // Only completion is checked, so any ping that finishes in time counts as reachable.
            if (pingMasterServer.isDone)
            {
                WWW w;
                if (allowTwitchVoting)
                {
                    w = new WWW(surveyURL + "?question");
                }
                else
                {
                    // The "limitToAnswered" flag is added only when answers will be read from the
                    // server rather than collected from chat.
                    w = new WWW(surveyURL + "?question&limitToAnswered");
                }

                yield return w;

                // The first non-empty line of the reply is the numeric question ID and the second
                // is the question text.
                string[] subs = w.text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                question = subs[1];
                questionID = int.Parse(subs[0]);
            }
            else
            {
                Debug.Log("Cound not connect to database.  Using local questions.");
                questionID = UnityEngine.Random.Range(0, offQuestion.numberOfQuestionsLoaded);
                question = offQuestion.questions[questionID, 8];
                // Only Start reads this setting from prefs, so after a failed ping every later
                // round stays offline.
                offlineQuestions = true;
            }
        }
        vote_q.text = question;

            // Repeats the whole voting period while nobody has voted and chat voting is on.
            // Without chat voting it runs once and loads answers instead of counting down.
            do{
                timer = votingTime;
                if (allowTwitchVoting)
                {
                    twitchIRC.SendMsg("VOTING OPEN: \"" + question + "\"");
                    twitchIRC.SendMsg("Vote by typing \"#vote [Your Response]\".");
                    twitchIRC.SendMsg("Your responses will be anonymized and then saved to help improve this game and for use in offline mode.");
               }
                else
                {
                    timer = 0;
                    syncDely = 0;
                    if (!offlineQuestions)
                    {
                        // The reply has up to eight "answer count" lines, then the total voter
                        // count on the ninth. Splitting with None keeps empty lines in place, so
                        // each index stays fixed and empty slots are skipped. Split(' ') keeps
                        // only the text before the first space, matching the space-free answers
                        // that chat voting stores.
                        WWW w = new WWW(surveyURL + "?answer="+questionID);
                        yield return w;
                        string[] subs = w.text.Split(new string[]{"\r\n","\n"},StringSplitOptions.None);
                        foreach(String ss in subs)
                        {
                            Debug.Log(ss);
                        }
                        if(subs[0] != String.Empty)
                        {
                            answers.Add(subs[0].Split(' ')[0]);
                            votes.Add(int.Parse(subs[0].Split(' ')[1]));
                        }
                    if (subs[1] != String.Empty)
                    {
                        answers.Add(subs[1].Split(' ')[0]);
                        votes.Add(int.Parse(subs[1].Split(' ')[1]));
                    }
                    if (subs[2] != String.Empty)
                    {
                        answers.Add(subs[2].Split(' ')[0]);
                        votes.Add(int.Parse(subs[2].Split(' ')[1]));
                    }
                    if (subs[3] != String.Empty)
                    {
                        answers.Add(subs[3].Split(' ')[0]);
                        votes.Add(int.Parse(subs[3].Split(' ')[1]));
                    }
                    if (subs[4] != String.Empty)
                    {
                        answers.Add(subs[4].Split(' ')[0]);
                        votes.Add(int.Parse(subs[4].Split(' ')[1]));
                    }
                    if (subs[5] != String.Empty)
                    {
                        answers.Add(subs[5].Split(' ')[0]);
                        votes.Add(int.Parse(subs[5].Split(' ')[1]));
                    }
                    if (subs[6] != String.Empty)
                    {
                        answers.Add(subs[6].Split(' ')[0]);
                        votes.Add(int.Parse(subs[6].Split(' ')[1]));
                    }
                    if (subs[7] != String.Empty)
                    {
                        answers.Add(subs[7].Split(' ')[0]);
                        votes.Add(int.Parse(subs[7].Split(' ')[1]));
                    }
                        numberOfVoters = int.Parse(subs[8]);
                    }
                    else
                    {
                    // Copies all eight stored answers and counts. numberOfVoters is their sum, so
                    // each score is that answer's share of the stored total: counts 50, 30 and 20
                    // with the rest 0 give 50, 30 and 20 points.
                    answers.Add(offQuestion.questions[questionID, 0]);
                    votes.Add(offQuestion.scores[questionID, 0]);

                    answers.Add(offQuestion.questions[questionID, 1]);
                    votes.Add(offQuestion.scores[questionID, 1]);

                    answers.Add(offQuestion.questions[questionID, 2]);
                    votes.Add(offQuestion.scores[questionID, 2]);

                    answers.Add(offQuestion.questions[questionID, 3]);
                    votes.Add(offQuestion.scores[questionID, 3]);

                    answers.Add(offQuestion.questions[questionID, 4]);
                    votes.Add(offQuestion.scores[questionID, 4]);

                    answers.Add(offQuestion.questions[questionID, 5]);
                    votes.Add(offQuestion.scores[questionID, 5]);

                    answers.Add(offQuestion.questions[questionID, 6]);
                    votes.Add(offQuestion.scores[questionID, 6]);

                    answers.Add(offQuestion.questions[questionID, 7]);
                    votes.Add(offQuestion.scores[questionID, 7]);

                    numberOfVoters = offQuestion.scores[questionID, 0] + offQuestion.scores[questionID, 1] + offQuestion.scores[questionID, 2] + offQuestion.scores[questionID, 3] + offQuestion.scores[questionID, 4] + offQuestion.scores[questionID, 5] + offQuestion.scores[questionID, 6] + offQuestion.scores[questionID, 7];
                }
                }
            while (timer > 0)
            {
                vote_info.text = "Time Remaining: " + timer + " seconds.\nResponses: " + users.Count + " | Last Vote: " + lastVoter;
                // timer / 10f equals timer / 10 only when timer is a multiple of 10, because the
                // integer division drops the remainder. So the chat reminder goes out at 60, 50
                // and so on down to 10.
                if(timer / 10f == timer / 10)
                {
                    twitchIRC.SendMsg("VOTING OPEN (" + timer + " seconds remaining): \"" + question + "\"");
                    twitchIRC.SendMsg("Vote by typing \"#vote [Your Response]\".");
                }
                timer--;
                yield return new WaitForSecondsRealtime(1f);
            }
            }while(users.Count <= 0 && allowTwitchVoting);


        vote_q.text = "Voting over.\nWaiting for stream delay.";
        vote_how.enabled = false;

        // votingOpen is still true during this countdown, so votes keep counting for viewers who
        // see the question late.
        timer = syncDely;
        if (allowTwitchVoting)
        {
            twitchIRC.SendMsg("Vote is almost over.  This is your last chance to vote.");
        }
        while (timer > 0)
        {
            vote_info.text = "Time Remaining: " + timer + " seconds.\nResponses: " + users.Count + " | Last Vote: " + lastVoter;
            timer--;
            yield return new WaitForSecondsRealtime(1f);
           
        }

        if (allowTwitchVoting)
        {
            twitchIRC.SendMsg("Vote is over.  If you did not vote you can vote in the next round.");
        }

        // From here, votes still queued from chat see votingOpen false and are dropped.
        votingOpen = false;



        // used starts above any realistic count so that the first pass takes the highest count;
        // usedIndex -1 lets an equal count at index 0 qualify.
        int used = 1000000;
        int top = 0;

        int ind = 0;

        int count = 0;
        int topIndex = -1;
        int usedIndex = -1;
        // The board has 8 slots, so at most 8 answers are ranked.
        numberOfAnswers = answers.Count;

        if(numberOfAnswers > 8)
        {
            numberOfAnswers = 8;
        }

        // Each pass picks the highest vote count that comes after the last accepted answer
        // ("used" at "usedIndex"): a lower count, or the same count later in the list. So answers
        // come out in descending order, tied ones in list order, each once.
        while (ind < numberOfAnswers)
        {
            count = 0;
            foreach (int i in votes)
            {
                if (i > top && (used > i || (used == i && count > usedIndex)))
                {
                    top = i;
                    topIndex = count;
                }
                count++;
            }

            if (allowTwitchVoting)
            {
                // With chat voting each user votes once, so the divisor is the number of distinct
                // voters and the shares add up to at most 100.
                numberOfVoters = users.Count;
            }
            // An answer needs at least 10% of voters to go on the board, and it scores its rounded
            // share. For example, 7 of 40 voters is 17.5%, worth 18 points, while 3 of 40 is 7.5%
            // and is cut. Later picks are never larger, so setting numberOfAnswers to ind ends the
            // loop and the board stops at the first cut, or when no answer is left.
            if (topIndex >= 0 && ((float)votes[topIndex] / (float)numberOfVoters) * 100f >= 10f)
            {
                topAnswers[ind] = answers[topIndex];
                topScores[ind] = Mathf.RoundToInt(((float)votes[topIndex] / (float)numberOfVoters) * 100f);
                ind++;
                used = votes[topIndex];
                usedIndex = topIndex;
                top = 0;
                topIndex = -1;
            }
            else
            {
                numberOfAnswers = ind;
            }

        }

        // Uploads every chat-collected answer with its vote count, one request at a time, and only
        // when online questions are in use. The answer text is URL-escaped.
        if ((!offlineQuestions) && allowTwitchVoting)
        {
            int i = 0;
            foreach (String s in answers)
            {
                WWW w = new WWW(surveyURL + "?add=" + questionID + "&votes=" + votes[i] + "&answer=" + WWW.EscapeURL(answers[i]) + "&version="+VERSION);
                yield return w;
                Debug.Log(w.text);
                i++;
            }
        }


        strikes = 0;

        questionDisplay.text = question;

        // Fresh found flags for the new board.
        answersFound = new bool[8];




        foreach (GameObject g in pointsBackground)
        {
            g.SetActive(false);
        }

        foreach (TextMeshProUGUI t in displayPoints)
        {
             t.text = String.Empty;
        }

        foreach (TextMeshProUGUI t in displayAnswers)
        {
            t.text = String.Empty;
        }

        foreach (GameObject g in displayNumbers)
        {
            g.SetActive(false);
        }

        // Numbered placeholders appear only for the slots in use this round.
        for (int i = 0; i < numberOfAnswers; i++)
        {
            displayNumbers[i].SetActive(true);
        }

        if (allowTwitchVoting)
        {
            bottomText.text = "We surveyed " + numberOfVoters + " of your Twitch viewers and asked them...";
        }
        else
        {
            bottomText.text = "We surveyed " + numberOfVoters + " Twitch viewers and asked them..";
        }

        vote_holder.SetActive(false);

        // Fades the music by 0.05 per frame, about 20 frames from volume 1 to silence.
        StartCoroutine(stopMusic(0.05f));

        p1_background.GetComponent<Image>().color = normalColor;
        p2_background.GetComponent<Image>().color = normalColor;

        // Pauses three seconds before highlighting the current player and opening the answer box.
        yield return new WaitForSecondsRealtime(3f);


        if (player1Turn)
        {
            p1_background.GetComponent<Image>().color = highlightedColor;
        }
        else
        {
            p2_background.GetComponent<Image>().color = highlightedColor;
        }

        answer_Holder.SetActive(true);
        if (player1Turn)
        {
            if (player1 != String.Empty)
            {
                answer_info.text = player1 + " enter your answer (or type #answer into the chat)";
                bottomText.text = player1 + ", it's your round.";
            }
            else
            {
                answer_info.text = "Player 1 enter your answer.";
                bottomText.text = "Player 1, it's your round.";
            }
        }
        else
        {
            if (player2 != String.Empty)
            {
                answer_info.text = player2 + " enter your answer (or type #answer into the chat)";
                bottomText.text = player2 + ", it's your round.";
            }
            else
            {
                answer_info.text = "Player 2 enter your answer.";
                bottomText.text = "Player 2, it's your round.";
            }
        }

        // Set last, so the end-of-round coroutines wait for next_Button only once a round has been
        // set up.
        waitToGo = true;
    }

    /// <summary>
    /// Lowers the volume by rate each frame until it reaches 0 or below, then stops playback and
    /// resets the volume to 1 so that the next Play starts at full volume.
    /// </summary>
    public IEnumerator stopMusic(float rate)
    {
        while(_as.volume > 0f)
        {
            _as.volume = _as.volume - rate;
            yield return new WaitForEndOfFrame();
        }
        _as.Stop();
        _as.volume = 1f;
    }

    public void quit()
    {
        // Loads the scene at build index 0.
        Application.LoadLevel(0);
    }
}
