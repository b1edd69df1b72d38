using Client.Network.Game;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Packets written in more than one place. World positions go relative to the map's origin (the server's
    /// coordinates); a hit's damage is packed with its buff flag: damage &lt;&lt; 1 | buff.
    /// </summary>
    internal static class PacketTemplates
    {
        internal static Vector3 ReadWorldPosition(IIncomingPacket packet, Vector3 mapOffset)
        {
            return packet.ReadVector3() + mapOffset;
        }

        internal static void WriteWorldPosition(IOutgoingPacket packet, Vector3 position, Vector3 mapOffset)
        {
            packet.WriteVector3(position - mapOffset);
        }

        /// <summary>
        /// AvatarHit: shooter, victim, weapon, damage &lt;&lt; 1 | buff.
        /// </summary>
        internal static void SendHitPacket(IGameNetwork network, int shooterId, int victimId, int weaponId, int damage, bool buffApplied)
        {
            var packet = network.CreatePacket(PacketKind.AvatarHit, PacketDeliveryIntent.Reliable, false);
            packet.WriteInt(shooterId);
            packet.WriteInt(victimId);
            packet.WriteInt(weaponId);
            packet.WriteInt(damage << 1 | (buffApplied ? 1 : 0));
            packet.Send();
        }

        /// <summary>
        /// BotHit, a bot's hit on a player: bot, victim, weapon, armorPiercing &lt;&lt; 16 | damage &lt;&lt; 1 | buff.
        /// </summary>
        internal static void SendBotHitPacket(IGameNetwork network, int victimId, int botId, int damage, int armorPiercing, int weaponId, bool buffApplied)
        {
            var packet = network.CreatePacket(PacketKind.BotHit, PacketDeliveryIntent.Reliable, false);
            packet.WriteInt(botId);
            packet.WriteInt(victimId);
            packet.WriteInt(weaponId);
            packet.WriteInt(armorPiercing << 16 | damage << 1 | (buffApplied ? 1 : 0));
            packet.Send();
        }

        /// <summary>
        /// VehicleCollision: vehicle, speed of the crash.
        /// </summary>
        internal static void SendVehicleCollisionPacket(IGameNetwork network, int vehicleId, float magnitude)
        {
            var packet = network.CreatePacket(PacketKind.VehicleCollision, PacketDeliveryIntent.Reliable, false);
            packet.WriteInt(vehicleId);
            packet.WriteFloat(magnitude);
            packet.Send();
        }
    }
}
