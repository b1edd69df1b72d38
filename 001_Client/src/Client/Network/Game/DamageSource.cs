namespace Client.Network.Game
{
    /// <summary>
    /// Содержит перечисления источников урона вне башен
    /// </summary>
    public enum DamageSource
    {
        /// <summary>
        /// Зона
        /// </summary>
        Zone = -1,
        /// <summary>
        /// Высота
        /// </summary>
        Height = -2,
        /// <summary>
        /// Транспортное средство
        /// </summary>
        Vehicle = -3,
        /// <summary>
        /// Взрыв транспортного средства
        /// </summary>
        VehicleExplosion = -4,
        /// <summary>
        /// Аирдроп
        /// </summary>
        Airdrop = -5,
        /// <summary>
        /// Завершение
        /// </summary>
        Finishing = -6,
    }
}
