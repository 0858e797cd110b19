namespace IxneVia.Kernel32
{
    /// <summary>
    /// ShowWindow commands.
    /// </summary>
    public enum SW
    {
        Hide = 0,
        ShowNoActivate = 4,
        Show = 5,
        ShowNA = 8
    }
}
