/*
 * Kinds of consumable effect; GrenadeManager's Burst damages only for Explosion.
 */
namespace Client.Game.Items
{
    public enum ConsumableEffect
    {
        Healing,
        Damage,
        Explosion,
        Mine,
        Turret,
        Drone,
        Gush,
        Puddle,
        Scanning,
    }
}
