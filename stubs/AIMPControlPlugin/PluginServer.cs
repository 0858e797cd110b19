// Stand-in of the AIMP player's HTTP control plugin: a small HTTP server on 127.0.0.1 that keeps
// the state of a player (a short play list, play/pause/stop, a position that advances while
// playing, volume) and answers the actions that AIMPHttpRemote.AIMPRemote sends.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace AIMPControlPlugin
{
    public class PluginServer
    {
        private static readonly string[] s_Titles = { "Intro.mp3", "Second Song.mp3", "Finale.mp3" };
        private static readonly int[] s_Lengths = { 185, 242, 310 };

        private readonly object m_Lock = new object();
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private int m_Track;
        private int m_Status; // 0 stopped, 1 playing, 2 paused (get_custom_status&status=4)
        private double m_Position;
        private double m_LastTick;
        private int m_Volume = 50;

        public PluginServer(int i_Port)
        {
            m_Listener.Prefixes.Add("http://127.0.0.1:" + i_Port + "/");
        }

        public void Start()
        {
            m_Listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_Listener.Close();
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string action = context.Request.QueryString["action"];
                string answer;
                lock (m_Lock)
                {
                    advance();
                    answer = handle(action, context.Request.QueryString);
                }
                context.Response.StatusCode = answer == null ? 404 : 200;
                byte[] body = Encoding.UTF8.GetBytes(answer ?? "unknown action");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        // Moves the position on by the time that passed while playing, to the next tracks at their ends.
        private void advance()
        {
            double now = m_Clock.Elapsed.TotalSeconds;
            if (m_Status == 1)
            {
                m_Position += now - m_LastTick;
                while (m_Position >= s_Lengths[m_Track])
                {
                    m_Position -= s_Lengths[m_Track];
                    m_Track = (m_Track + 1) % s_Titles.Length;
                }
            }
            m_LastTick = now;
        }

        private string handle(string i_Action, System.Collections.Specialized.NameValueCollection i_Query)
        {
            switch (i_Action)
            {
                case "get_custom_status":
                    return i_Query["status"] == "4" ? m_Status.ToString() : "0";
                case "get_song_current":
                    return string.Format("{{\"status\":\"OK\",\"PlayingList\":\"Default\",\"PlayingFile\":{0},\"PlayingFileName\":\"{1}\",\"length\":{2}}}",
                        m_Track, s_Titles[m_Track], s_Lengths[m_Track]);
                case "get_track_position":
                    return string.Format("{{\"position\":{0},\"length\":{1}}}", (int)m_Position, s_Lengths[m_Track]);
                case "get_volume":
                    return m_Volume.ToString();
                case "player_play":
                    m_Status = 1;
                    return "OK";
                case "player_pause":
                    m_Status = m_Status == 1 ? 2 : m_Status;
                    return "OK";
                case "player_next":
                    changeTrack(1);
                    return "OK";
                case "player_prevous":
                    changeTrack(s_Titles.Length - 1);
                    return "OK";
                case "set_volume":
                    int volume;
                    if (!int.TryParse(i_Query["volume"], out volume))
                    {
                        return null;
                    }
                    m_Volume = Math.Max(0, Math.Min(100, volume));
                    return "OK";
            }
            return null;
        }

        private void changeTrack(int i_Step)
        {
            m_Track = (m_Track + i_Step) % s_Titles.Length;
            m_Position = 0;
        }

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.WriteLine("usage: mono AIMPControlPlugin.exe PORT");
                return 1;
            }
            new PluginServer(port).Start();
            Console.WriteLine("AIMP control plugin stand-in listening on 127.0.0.1:" + port + " (Ctrl+C ends it)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
