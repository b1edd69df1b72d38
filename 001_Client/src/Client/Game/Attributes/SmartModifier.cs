namespace Client.Game.Attributes
{
    /// <summary>
    /// A modifier whose value is read each time the attribute is calculated, added after the item modifiers.
    /// </summary>
    public class SmartModifier
    {
        public float value;
    }
}
