/*
 * Delivery modes passed to IGameNetwork.CreatePacket when building an outgoing packet.
 */
namespace Client.Network.Game
{
    public enum PacketDeliveryIntent
    {
        Reliable,
        Unreliable,
        UnreliableSequenced,
    }
}
