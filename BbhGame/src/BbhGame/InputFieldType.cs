namespace BbhGame
{
    /// <summary>
    /// Which text the input overlay is asking for.
    /// </summary>
    public enum InputFieldType
    {
        None,
        Name,
        Email,
    }
}
