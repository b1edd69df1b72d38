using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.Items
{
    /// <summary>
    /// Makes loot items on the ground from their prefabs, glowing in their rarity's colour.
    /// </summary>
    internal class ItemsPrefabsLoader
    {
        /// <summary>
        /// Loads "Prefabs/Items/&lt;slot&gt;/&lt;name&gt;" and instantiates it. The prefab must
        /// carry an Item component. The rarity colour replaces the RGB of the particle material,
        /// but its alpha comes from the item's own defaultParticleColor.
        /// </summary>
        internal GameObject LoadAndInstantiate(string name, SlotType slot, Rarity rarity)
        {
            var itemObject = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Items/" + slot + "/" + name));
            var item = itemObject.GetComponent<Item>();
            Color color = RarityColor.Get(rarity);
            color.a = item.defaultParticleColor;
            item.psMaterial.SetColor("_Color", color);
            return itemObject;
        }
    }
}
