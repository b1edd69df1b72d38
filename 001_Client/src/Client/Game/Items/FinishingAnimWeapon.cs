/*
 * Names the two finishing animation weapons: Knife and Rifle.
 */
namespace Client.Game.Items
{
    public enum FinishingAnimWeapon
    {
        Knife,
        Rifle,
    }
}
