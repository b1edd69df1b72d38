using System;

namespace Client.Game.Attributes
{
    /// <summary>
    /// An attribute's value in an item's data.
    /// </summary>
    [Serializable]
    public struct AttributeValue
    {
        public AttributeType attributeType;
        public float value;
    }
}
