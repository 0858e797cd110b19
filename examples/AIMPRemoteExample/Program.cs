// Example: remote control of the player through AIMPRemote, printing every event it raises.
// Start the player's HTTP control plugin (or its stand-in) first: mono AIMPControlPlugin.exe PORT
using System;
using System.Threading;
using AIMPHttpRemote;

namespace AIMPRemoteExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Without an argument the port is 3333; a non-numeric first argument makes int.Parse
            // throw before anything connects.
            int port = args.Length > 0 ? int.Parse(args[0]) : 3333;
            AIMPRemote remote = new AIMPRemote();
            // The handlers are attached before Connect, so events raised while connecting are
            // printed too.
            remote.AIMPConnectionStateChanged += (s, e) => Console.WriteLine("connection: " + remote.AIMPConnectionState);
            remote.IsPlayingChanged += (s, e) => Console.WriteLine("playing: " + remote.IsPlaying);
            remote.PlayingTrackChanged += (s, e) => Console.WriteLine("track: " + remote.PlayingTrack.Title + " (" + remote.PlayingTrack.Length + ")");
            remote.PositionChanged += (s, e) => Console.WriteLine("position: " + remote.Position);
            remote.VolumeChanged += (s, e) => Console.WriteLine("volume: " + remote.Volume);

            remote.Connect(port, "127.0.0.1");
            Step("Play", remote.Play);
            Step("Pause", remote.Pause);
            Step("NextTrack", remote.NextTrack);
            Step("PreviousTrack", remote.PreviousTrack);
            // SetVolume takes a value, so it is wrapped in a lambda to fit Step's parameterless
            // Action.
            Step("SetVolume(80)", () => remote.SetVolume(80));
            Step("Mute", remote.Mute);
            Step("UnMute", remote.UnMute);
            remote.Disconnect();
        }

        /// <summary>
        /// Prints the command's name, runs it, then sleeps 2.5 s so that events it triggers print
        /// under its name before the next command starts.
        /// </summary>
        private static void Step(string name, Action command)
        {
            Console.WriteLine("> " + name);
            command();
            Thread.Sleep(2500);
        }
    }
}
