using System;

namespace IxneVia.BL.Interfaces.SharedClasses
{
    /// <summary>
    /// The game the dock sees running; its window's size in pixels.
    /// </summary>
    [Serializable]
    public class RunningGameData
    {
        public int width { get; set; }
        public int height { get; set; }
    }
}
