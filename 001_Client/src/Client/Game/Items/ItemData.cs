using Client.Game.Attributes;
using Client.Game.Buffs;
using UnityEngine;

namespace Client.Game.Items
{
    /// <summary>
    /// Предмет игры (оружие, броня, расходник, скил): общая часть данных.
    /// </summary>
    public class ItemData : ScriptableObject
    {
        public SlotType slot;
        public Rarity rarity;
        public BuffType buff;
        public float buffAmount;
        public float buffPeriod;
        public int buffTicks;
        public float buffMaxAmount;
        public AttributeValue[] baseAttributeValues;
        public AttributeValue[] absoluteModifiers;
        /// <summary>
        /// In percent.
        /// </summary>
        public AttributeValue[] relativeModifiers;
    }
}
