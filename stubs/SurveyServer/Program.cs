// Stands in for the game's survey web server: serves http://127.0.0.1:PORT/twitchFeud/get.php from
// memory, loaded from a questions file in the game's format (question ID = line number from 0).
//   ?question[&limitToAnswered]   "ID\nQUESTION", at random (among questions with a tally)
//   ?answer=ID                    eight "ANSWER COUNT" lines, best first, "" for an empty slot,
//                                 then the number surveyed
//   ?add=ID&votes=N&answer=A      adds N to answer A's tally
// Usage: dotnet run --project stubs/SurveyServer -- PORT QUESTIONS_FILE
using System.Net;

List<string> questions = new List<string>();
List<Dictionary<string, int>> tallies = new List<Dictionary<string, int>>();
foreach (string line in File.ReadAllLines(args[1]))
{
    string[] cols = line.Split('\t');
    Dictionary<string, int> tally = new Dictionary<string, int>();
    for (int i = 1; i + 1 < cols.Length; i += 2)
    {
        if (cols[i] != "")
        {
            tally[cols[i]] = int.Parse(cols[i + 1]);
        }
    }
    questions.Add(cols[0]);
    tallies.Add(tally);
}

HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/twitchFeud/");
listener.Start();
Console.WriteLine("Survey server on http://127.0.0.1:" + args[0] + "/twitchFeud/get.php");
while (true)
{
    HttpListenerContext context = listener.GetContext();
    Dictionary<string, string> query = context.Request.Url.Query.TrimStart('?').Split('&')
        .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
    string reply = "";
    if (query.ContainsKey("add"))
    {
        Dictionary<string, int> tally = tallies[int.Parse(query["add"])];
        tally[query["answer"]] = tally.GetValueOrDefault(query["answer"]) + int.Parse(query["votes"]);
        reply = "added";
    }
    else if (query.ContainsKey("answer"))
    {
        Dictionary<string, int> tally = tallies[int.Parse(query["answer"])];
        IEnumerable<string> best = tally.OrderByDescending(t => t.Value).Take(8).Select(t => t.Key + " " + t.Value);
        reply = string.Join("\n", best.Concat(Enumerable.Repeat("", 8)).Take(8)) + "\n" + tally.Values.Sum();
    }
    else if (query.ContainsKey("question"))
    {
        int[] ids = Enumerable.Range(0, questions.Count)
            .Where(id => !query.ContainsKey("limitToAnswered") || tallies[id].Values.Any(v => v > 0)).ToArray();
        int chosen = ids[Random.Shared.Next(ids.Length)];
        reply = chosen + "\n" + questions[chosen];
    }
    Console.WriteLine(context.Request.Url.PathAndQuery + " -> " + reply.Replace("\n", " | "));
    byte[] body = System.Text.Encoding.UTF8.GetBytes(reply);
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}
