/*
 * Two zone kinds, Blue as 0 and Red as 1.
 */
namespace Client.Network.Game
{
    public enum ZoneKind
    {
        Blue,
        Red,
    }
}
