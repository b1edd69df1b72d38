/*
 * Kinds of target a consumable's use aims at, None first.
 */
namespace Client.Game.Items
{
    public enum ConsumableTarget
    {
        None,
        Self,
        Point,
        PointBall,
        Direction,
        Beam,
    }
}
