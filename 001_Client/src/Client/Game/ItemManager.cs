using System;
using Client.MonoBehaviours;

namespace Client.Game
{
    /// <summary>
    /// Ids of the items the game's code uses by name (an item's name up to '_', the first such item).
    /// </summary>
    internal class ItemManager
    {
        internal readonly int knifeItemId = Find("Knife");
        internal readonly int uziItemId = Find("Uzi");
        internal readonly int assaultRifleItemId = Find("AssaultRifle");
        internal readonly int GrenadeItemId = Find("Grenade");
        internal readonly int MedkitItemId = Find("Medkit");
        internal readonly int RollItemId = Find("Roll");
        internal readonly int BarrageFireItemId = Find("BarrageFire");

        static int Find(string name)
        {
            return Array.FindIndex(Settings.Instance.itemSettings.Items, item => item.data.name.Split('_')[0] == name);
        }
    }
}
