/*
 * Sums attribute contributions per AttributeType into four stores and combines them on request.
 * AddModifiers and AddBaseAttributeValue add to what is already stored, so adding one item twice
 * counts it twice. Clear must come before a recalculation from scratch. GetCalculatedValue applies
 * the formula, then adds the current value of each smart modifier registered for the type.
 */
using System.Collections.Generic;
using Client.Game.Items;

namespace Client.Game.Attributes
{
    /// <summary>
    /// Attributes from items' data: (base values + absolute modifiers) * (1 + relative modifiers / 100) + smart modifiers.
    /// </summary>
    public class AttributesContainer
    {
        readonly Dictionary<AttributeType, float> baseValues = new Dictionary<AttributeType, float>();
        readonly Dictionary<AttributeType, float> absolute = new Dictionary<AttributeType, float>();
        readonly Dictionary<AttributeType, float> relative = new Dictionary<AttributeType, float>();
        readonly Dictionary<AttributeType, List<SmartModifier>> smart = new Dictionary<AttributeType, List<SmartModifier>>();

        public void Clear()
        {
            baseValues.Clear();
            absolute.Clear();
            relative.Clear();
            smart.Clear();
        }

        public void AddBaseAttributeValue(AttributeType type, float value)
        {
            baseValues[type] = Get(baseValues, type) + value;
        }

        public void AddSmartModifier(AttributeType type, SmartModifier modifier)
        {
            if (!smart.TryGetValue(type, out var modifiers))
                smart[type] = modifiers = new List<SmartModifier>();
            modifiers.Add(modifier);
        }

        /// <summary>
        /// The multiplier scales every entry of all three arrays, so 0.5 adds half of each item
        /// value.
        /// </summary>
        public void AddModifiers(ItemData data, float multiplier = 1f)
        {
            Add(baseValues, data.baseAttributeValues, multiplier);
            Add(absolute, data.absoluteModifiers, multiplier);
            Add(relative, data.relativeModifiers, multiplier);
        }

        public float GetCalculatedValue(AttributeType type)
        {
            float value = GetCalculatedValueWithoutSmartModifier(type);
            // Smart modifiers are held by reference, so changing a modifier's value after adding
            // it changes later results without adding it again.
            if (smart.TryGetValue(type, out var modifiers))
                foreach (var modifier in modifiers)
                    value += modifier.value;
            return value;
        }

        public float GetCalculatedValueWithoutSmartModifier(AttributeType type)
        {
            // Types that were never added count as 0, so an attribute with no data yields 0. For
            // example, base 100, absolute 20 and relative 50 give 120 * 1.5 = 180.
            return (Get(baseValues, type) + Get(absolute, type)) * (1 + Get(relative, type) / 100f);
        }

        static void Add(Dictionary<AttributeType, float> values, AttributeValue[] items, float multiplier)
        {
            foreach (var item in items)
                values[item.attributeType] = Get(values, item.attributeType) + item.value * multiplier;
        }

        static float Get(Dictionary<AttributeType, float> values, AttributeType type)
        {
            return values.TryGetValue(type, out var value) ? value : 0;
        }
    }
}
