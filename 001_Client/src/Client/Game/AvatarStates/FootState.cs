/*
 * Two foot states, Normal (0) and Crouch (1), by declaration order.
 */
namespace Client.Game.AvatarStates
{
    public enum FootState
    {
        Normal,
        Crouch,
    }
}
