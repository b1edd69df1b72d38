/*
 * Item rarity grades; RarityColor.Get turns a grade into the glow colour of loot.
 */
namespace Client.Game.Items
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare,
        Epic,
        Legendary,
        Player,
    }
}
