/*
 * Three ranks valued in order: Bronze 0, Silver 1, Gold 2.
 */
namespace Client.Lobby
{
    public enum Rank
    {
        Bronze,
        Silver,
        Gold,
    }
}
