namespace MyControls
{
    public enum State
    {
        Pass,
        Fail
    }
}

namespace MyControls.Events
{
    /// <summary>
    /// A menu item of a tile was clicked; Name and Text are the tile's.
    /// </summary>
    public delegate void MenuItemClickedEventHandler(string Name, string Text);
}
