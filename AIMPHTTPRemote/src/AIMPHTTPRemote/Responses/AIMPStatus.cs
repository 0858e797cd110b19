/*
 * Shapes for the JSON bodies returned by the player, filled by Json.NET during each poll: position
 * and length, and the current song's details.
 */
using System;
using AIMPHTTPRemote;
using Newtonsoft.Json;

namespace AIMPHttpRemote.Responses
{
    public class CurrentPosition
    {
        public Int32 position { get; set; }
        public Int32 length { get; set; }
    }
}

namespace AIMPHTTPRemote.Responses
{
    public class CurrentSong
    {
        public String status { get; set; }
        public String PlayingList { get; set; }
        public Int32 PlayingFile { get; set; }
        public String PlayingFileName { get; set; }
        public Int32 length { get; set; }
    }
}
