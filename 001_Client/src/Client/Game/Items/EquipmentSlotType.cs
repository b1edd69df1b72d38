namespace Client.Game.Items
{
    /// <summary>
    /// Equipment slots; a slot's item is byte (slot - 1) of the equipment's hash.
    /// </summary>
    public enum EquipmentSlotType
    {
        None,
        PrimaryWeapon,
        MeleeWeapon,
        Drone,
        SecondaryWeapon,
    }
}
