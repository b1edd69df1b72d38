/*
 * Identifies each packet type used with IGameNetwork.CreatePacket and SetHandler. Every member has
 * an explicit number, so reordering or inserting members leaves the existing values unchanged. The
 * numbers fall into ranges by topic, and some numbers are left unused, such as 9 and 13 to 29.
 */
namespace Client.Network.Game
{
    public enum PacketKind
    {
        Init = 1,
        GameState = 2,
        ClientState = 3,
        LootState = 4,
        AvatarState = 5,
        AvatarHit = 6,
        DeathLog = 7,
        GiveArmor = 8,
        VehicleState = 10,
        VehicleHit = 11,
        VehicleCollision = 12,

        // Inventory.
        Equip = 30,
        ItemPickUpRequest = 31,
        ItemDropRequest = 32,

        Medkit = 40,
        Grenade = 41,
        GrenadeInterruption = 42,

        // Mine
        Mine = 43,
        MineExplosion = 44,

        ApplyBuff = 45,
        TurretHit = 46,

        // Battle royale.
        RemainingTime = 51,
        StartMatch = 52,

        BotHit = 61,
        RemoteBotHit = 62,
        BotState = 63,
        BotDeathLog = 64,
        AirdropOpen = 65,
        FinishingHit = 66,

        #region Сундуки
        ChestOpen = 70,
        ChestDrop = 71,
        #endregion


        /// <summary>
        /// Ping and Pong packets sit beside the Ping and LastReceivePongTime values that
        /// IGameNetwork exposes.
        /// </summary>
        Sync = 99,
        Ping = 100,
        Pong = 101,

        Echo = 200,
    }
}
