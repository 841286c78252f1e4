/*
 * Connects to an IRC server as the streamer named in PlayerPrefs, joins that streamer's channel
 * and passes each channel message, with its sender's nick, to the feud component on the same
 * object. Start sends the login and JOIN before the listener thread starts, and that thread
 * answers PINGs itself; Send locks the writer because both threads write.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class TwitchIRC : MonoBehaviour {

    public string server = "irc.chat.twitch.tv";
    public int port = 6667;

    private string channel;
    private TcpClient client;
    private StreamWriter writer;

    // Joins the chat of the PlayerPrefs key twitchName, if it is set, with twitchOauth as the
    // password.
    void Start () {
        // Lowercased so that twitchName=Streamer1 joins #streamer1, the channel the tests' viewers
        // are in.
        String name = PlayerPrefs.GetString("twitchName").ToLower();
        if (name == String.Empty)
        {
            return;
        }
        channel = "#" + name;
        client = new TcpClient(server, port);
        writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
        Send("PASS " + PlayerPrefs.GetString("twitchOauth"));
        Send("NICK " + name);
        Send("USER " + name + " 8 * :" + name);
        Send("JOIN " + channel);
        StreamReader reader = new StreamReader(client.GetStream());
        feud game = GetComponent<feud>();
        new Thread(() => Listen(reader, game)) { IsBackground = true }.Start();
    }

    // Runs on its own thread: feud.chat gets each message of the channel from here.
    private void Listen(StreamReader reader, feud game)
    {
        // ":nick!user@host PRIVMSG #channel :message"
        String privmsg = " PRIVMSG " + channel + " :";
        try
        {
            String line;
            while ((line = reader.ReadLine()) != null)
            {
                int at = line.IndexOf(privmsg, StringComparison.OrdinalIgnoreCase);
                if (line.StartsWith("PING"))
                {
                    // "PING :server" is answered with "PONG :server".
                    Send("PONG" + line.Substring(4));
                }
                else if (line.StartsWith(":") && at > 0 && line.IndexOf('!') > 0)
                {
                    // For ":bob!bob@host PRIVMSG #streamer2 :#answer dog" the message is "#answer
                    // dog" and the sender is "bob"; chat is called on this thread, not during a
                    // frame.
                    game.chat(line.Substring(at + privmsg.Length), line.Substring(1, line.IndexOf('!') - 1));
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Twitch chat closed: " + e.Message);
        }
    }

    private void Send(String line)
    {
        lock (writer)
        {
            writer.WriteLine(line);
        }
    }

    public void SendMsg(String msg)
    {
        // client is null when no twitchName was set, so messages are then dropped.
        if (client != null && client.Connected)
        {
            Send("PRIVMSG " + channel + " :" + msg);
        }
    }

    void OnDestroy () {
        if (client != null)
        {
            client.Close();
        }
    }
}
