namespace IxneVia.BL.Interfaces.Enums
{
    /// <summary>
    /// The window edge or corner a page drags to resize its window.
    /// </summary>
    public enum eWindowDragEdge
    {
        Left,
        Right,
        Top,
        TopLeft,
        TopRight,
        Bottom,
        BottomLeft,
        BottomRight
    }
}
