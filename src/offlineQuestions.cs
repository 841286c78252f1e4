using System;
using System.IO;
using UnityEngine;

public class offlineQuestions : MonoBehaviour {

    public bool waitForLoading = true;

    // Columns 0-7 of a row hold the answers and column 8 the question; scores holds the counts.
    public string[,] questions;
    public int[,] scores;
    public int numberOfQuestionsLoaded = 0;

    // Each line of questions.txt is the question, then up to eight ANSWER and COUNT pairs, all
    // tab-separated. A missing slot is an empty answer with a count of 0.
    void Start () {
        string[] lines = File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, "questions.txt"));
        questions = new string[lines.Length, 9];
        scores = new int[lines.Length, 8];
        foreach (String line in lines)
        {
            string[] cols = line.Split('\t');
            if (cols[0] == String.Empty)
            {
                continue;
            }
            questions[numberOfQuestionsLoaded, 8] = cols[0];
            for (int i = 0; i < 8; i++)
            {
                questions[numberOfQuestionsLoaded, i] = (2 * i + 1 < cols.Length) ? cols[2 * i + 1] : String.Empty;
                scores[numberOfQuestionsLoaded, i] = (2 * i + 2 < cols.Length) ? int.Parse(cols[2 * i + 2]) : 0;
            }
            numberOfQuestionsLoaded++;
        }
        waitForLoading = false;
    }
}
