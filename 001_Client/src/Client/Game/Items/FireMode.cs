/*
 * Lists the two firing modes a weapon can have: Auto and Semi.
 */
namespace Client.Game.Items
{
    public enum FireMode
    {
        Auto,
        Semi,
    }
}
