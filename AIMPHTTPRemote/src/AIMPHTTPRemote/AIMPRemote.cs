/*
 * Remotely watches and drives an AIMP player over its HTTP interface. Connect opens a TCP socket
 * to check the host and port are reachable, runs one status poll, then starts a background loop
 * that polls again every 500 ms while playing and every 1000 ms otherwise. Each poll makes
 * separate HTTP GET requests for play status, current song, position and volume, and writes the
 * results through private property setters that raise change events. Commands such as play, pause
 * and volume go out as the same kind of request, but only while the socket exists and the state is
 * Connected. Any failed request or parse calls Disconnect, which sets the state and ends the loop.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using Microsoft.Win32;
using System.IO;
using AIMPHTTPRemote;
using AIMPHTTPRemote.Responses;

namespace AIMPHttpRemote
{
    /// <summary>
    /// The poll loop writes the cached state and raises the change events on a background thread,
    /// so handlers run there rather than on the thread that called Connect.
    /// </summary>
    public class AIMPRemote
    {
        private int m_Port;
        private string m_AIMPHost;
        private TcpClient m_Client;

        //local members for property updates
        public event EventHandler AIMPConnectionStateChanged;
        /// <summary>
        /// Starts at Idle, the enum's zero value, until Connect is first called.
        /// </summary>
        public eAIMPConnectionState m_AIMPConnectionState;
        public event EventHandler IsPlayingChanged;
        public bool m_IsPlaying;
        public event EventHandler VolumeChanged;
        public int m_Volume;
        public event EventHandler PlayingTrackChanged;
        public Track m_PlayingTrack;
        public event EventHandler PositionChanged;
        public int m_Position;

        /// <summary>
        /// Volume saved by Mute for UnMute; it stays 0 until Mute is first called.
        /// </summary>
        private int m_PreMuteVolume;

        public AIMPRemote()
        {
            // Gives the first poll a non-null title to compare against; no handler can be attached
            // yet, so PlayingTrackChanged reaches no one here.
            PlayingTrack = new Track { Title = string.Empty, Length = 0 };
        }

        #region POST2.1 COMMANDS
        /// <summary>
        /// send command to AIMP get respons
        /// </summary>
        private string GetRespons(string action)
        {
            // The action is appended unescaped, so callers add extra parameters with their own
            // '&', as in get_custom_status&status=4.
            string urlString = "http://" + m_AIMPHost + ":"
                + m_Port + "/?action=" + action;
            var request = (HttpWebRequest)WebRequest.Create(urlString);
            // GetResponse throws on network errors and non-success status codes; nothing here
            // catches, so pollAIMPStatus's handler turns the failure into a disconnect.
            var response = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }


        /// <summary>
        /// send command to AIMP
        /// </summary>
        private void sendCommand(string command)
        {
            // The TCP client serves only as a connected flag; the command itself goes over a new
            // HTTP request. Commands sent while connecting or after disconnecting are dropped
            // without notice.
            if (m_Client != null && AIMPConnectionState == eAIMPConnectionState.Connected)
            {
                try
                {
                    string urlString = "http://" + m_AIMPHost + ":"
                        + m_Port + "/?action=" + command;
                    var request = (HttpWebRequest)WebRequest.Create(urlString);
                    var response = (HttpWebResponse)request.GetResponse();
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        // The body is read and discarded; only the absence of an exception
                        // matters.
                        streamReader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    // A failed command ends the session the same way a failed poll does.
                    Disconnect();
                }
            }
        }



        /// <summary>
        /// Poll AIMP status to get update on changes
        /// </summary>
        private void pollAIMPStatus()
        {
            try
            {
                //update play status
                string respons = GetRespons("get_custom_status&status=4");
                // The body is read as a bare integer matched against eAIMPPlayStatus (0 stopped, 1
                // playing, 2 paused); any other number matches no case and leaves IsPlaying
                // unchanged, while non-numeric text throws.
                eAIMPPlayStatus status = (eAIMPPlayStatus)Convert.ToInt32(respons);
                switch (status)
                {
                    case eAIMPPlayStatus.Playing:
                        {
                            if (!IsPlaying)
                            {
                                IsPlaying = true;
                            }
                        }
                        break;

                    case eAIMPPlayStatus.Paused:
                    case eAIMPPlayStatus.Stoped:
                        {
                            if (IsPlaying)
                            {
                                IsPlaying = false;
                            }
                        }
                        break;
                }

                //track changed?
                string songDetail = GetRespons("get_song_current");
                CurrentSong song = JsonConvert.DeserializeObject<CurrentSong>(songDetail);
                // A track change is detected by file name alone, so replaying the same file keeps
                // the old Track and raises no event.
                if (song.PlayingFileName != PlayingTrack.Title)
                {
                    PlayingTrack = new Track { Length = song.length, Title = song.PlayingFileName };
                }

                // position
                respons = GetRespons("get_track_position");
                AIMPHttpRemote.Responses.CurrentPosition position = JsonConvert.DeserializeObject<AIMPHttpRemote.Responses.CurrentPosition>(respons);
                if (position.position != m_Position)
                {
                    Position = position.position;
                }

                // volume
                respons = GetRespons("get_volume");
                // Volume arrives as a bare integer; the setter raises VolumeChanged only when it
                // differs.
                int volume = Convert.ToInt32(respons);
                if (Volume != volume)
                {
                    Volume = volume;
                }
            }
            catch (Exception)
            {
                // Any failure in the four requests, parse errors included, disconnects; updates
                // applied before the failing step stay in place.
                Disconnect();
            }
        }
        #endregion

        #region AIMP
        /// <summary>
        /// connect to AIMP remote application
        /// </summary>
        public void Connect(int i_Port, string i_AIMPHost)
        {
            m_AIMPHost = i_AIMPHost;
            m_Port = i_Port;
            // Subscribers see Connecting before any network work starts.
            AIMPConnectionState = eAIMPConnectionState.Connecting;

            // check 32 or 64 bit
            string appLocation = null;
            var Key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\Media\AIMP\shell\open\command");
            if (Key == null)
            {
                Key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Clients\Media\AIMP\shell\open\command");
            }
            if (Key != null)
            {
                appLocation = Key.GetValue(null) as string;
                Key.Close();
            }

            // The TcpClient constructor throws when the host refuses, so a failed connect surfaces
            // as an exception rather than the Disconnected branch; the state is set to Disconnected
            // before it is rethrown.
            try
            {
                m_Client = new TcpClient(m_AIMPHost, m_Port);
            }
            catch (Exception)
            {
                AIMPConnectionState = eAIMPConnectionState.Disconnected;
                throw;
            }
            if (m_Client.Connected)
            {
                // The first poll runs before the state becomes Connected; if it fails, Disconnect
                // runs and Connect returns with the state Disconnected and no poll loop.
                pollAIMPStatus();
                if (AIMPConnectionState == eAIMPConnectionState.Disconnected)
                {
                    return;
                }
                // Set only after a successful first poll, so the loop below starts with fresh
                // values.
                AIMPConnectionState = eAIMPConnectionState.Connected;

                // get updates
                Action t_updateStatus = () =>
                {
                    // The state is checked once per pass, so after Disconnect the loop ends once
                    // its current sleep and poll finish.
                    while (AIMPConnectionState == eAIMPConnectionState.Connected)
                    {
                        // The wait comes before each poll, so the first loop poll runs 500 or 1000
                        // ms after the one Connect made.
                        Thread.Sleep(IsPlaying ? 500 : 1000);
                        pollAIMPStatus();
                    }
                };
                // BeginInvoke starts the loop on a thread-pool thread, so Connect returns at once.
                t_updateStatus.BeginInvoke(null, null);

            }
            else
            {
                AIMPConnectionState = eAIMPConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// disonnect from AIMP remote application
        /// </summary>
        public void Disconnect()
        {
            // The state is set first so the poll loop sees Disconnected on its next check and
            // stops.
            AIMPConnectionState = eAIMPConnectionState.Disconnected;
            // Taken in one step, so a poll and a command that fail together do not both close it.
            TcpClient client = Interlocked.Exchange(ref m_Client, null);
            if (client != null)
            {
                client.Close();
            }
        }

        public void Play()
        {
            // Guarded by the cached IsPlaying, which can lag the player by up to one poll
            // interval, so a Play just after playback started elsewhere is skipped.
            if (!IsPlaying)
            {
                sendCommand("player_play");
            }
        }


        public void Pause()
        {
            if (IsPlaying)
            {
                sendCommand("player_pause");
            }
        }


        public void NextTrack()
        {
            sendCommand("player_next");
        }


        public void PreviousTrack()
        {
            sendCommand("player_prevous");
        }


        public void SetVolume(int i_Volume)
        {
            // No range check; the value goes into the query unchanged, and Volume updates only
            // when the next poll reads it back.
            sendCommand("set_volume&volume=" + i_Volume);
        }


        public void Mute()
        {
            // Saves the last polled volume: with Volume 40, Mute stores 40 and sends 0, and UnMute
            // sends 40. Calling Mute again after a poll has read 0 stores 0, so UnMute then leaves
            // the player silent.
            m_PreMuteVolume = m_Volume;
            SetVolume(0);
        }


        public void UnMute()
        {
            SetVolume(m_PreMuteVolume);
        }
        #endregion

        #region Properties
        public eAIMPConnectionState AIMPConnectionState
        {
            get { return this.m_AIMPConnectionState; }
            private set
            {
                // Events fire only on a real change, so repeated polls with the same value raise
                // nothing; every property here works this way except PlayingTrack.
                if (this.m_AIMPConnectionState != value)
                {
                    m_AIMPConnectionState = value;
                    if (AIMPConnectionStateChanged != null)
                    {
                        AIMPConnectionStateChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool IsPlaying
        {
            get { return this.m_IsPlaying; }
            private set
            {
                if (this.m_IsPlaying != value)
                {
                    m_IsPlaying = value;
                    if (IsPlayingChanged != null)
                    {
                        IsPlayingChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public Int32 Volume
        {
            get { return this.m_Volume; }
            private set
            {
                if (this.m_Volume != value)
                {
                    m_Volume = value;
                    if (VolumeChanged != null)
                    {
                        VolumeChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public Track PlayingTrack
        {
            get { return this.m_PlayingTrack; }
            private set
            {
                // No equality check here; the poll assigns only on a new file name, so each
                // assignment stands for one change.
                this.m_PlayingTrack = value;
                if (PlayingTrackChanged != null)
                {
                    PlayingTrackChanged(this, EventArgs.Empty);
                }
            }

        }

        public int Position
        {
            get { return this.m_Position; }
            private set
            {
                if (this.m_Position != value)
                {
                    m_Position = value;
                    if (PositionChanged != null)
                    {
                        PositionChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        #endregion
    }

    public struct Track
    {
        public string Title;
        public int Length;
    }

    /// <summary>
    /// Idle is the initial value; after Disconnect the state stays Disconnected until Connect is
    /// called again.
    /// </summary>
    public enum eAIMPConnectionState
    {
        Idle = 0,
        Connecting,
        Connected,
        Disconnected
    }

    /// <summary>
    /// The numeric values must match the integers returned by get_custom_status&amp;status=4, which
    /// the poll casts directly.
    /// </summary>
    public enum eAIMPPlayStatus
    {
        Stoped = 0,
        Playing,
        Paused
    }
}
