/*
 * Kinds of animation for a consumable's use: none, dash, roll.
 */
namespace Client.Game.Items
{
    public enum ConsumableAnimationType
    {
        None,
        Dash,
        Roll,
    }
}
