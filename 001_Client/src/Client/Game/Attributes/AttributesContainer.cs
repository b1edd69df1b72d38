using System.Collections.Generic;
using Client.Game.Items;

namespace Client.Game.Attributes
{
    /// <summary>
    /// Attributes from items' data: (base values + absolute modifiers) * (1 + relative modifiers / 100).
    /// </summary>
    public class AttributesContainer
    {
        readonly Dictionary<AttributeType, float> baseValues = new Dictionary<AttributeType, float>();
        readonly Dictionary<AttributeType, float> absolute = new Dictionary<AttributeType, float>();
        readonly Dictionary<AttributeType, float> relative = new Dictionary<AttributeType, float>();

        public void AddModifiers(ItemData data, float multiplier = 1f)
        {
            Add(baseValues, data.baseAttributeValues, multiplier);
            Add(absolute, data.absoluteModifiers, multiplier);
            Add(relative, data.relativeModifiers, multiplier);
        }

        public float GetCalculatedValue(AttributeType type)
        {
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
