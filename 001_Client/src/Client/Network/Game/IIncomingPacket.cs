/*
 * Reads values from a received packet, with a Read method for each type that IOutgoingPacket can
 * write. IGameNetwork.SetHandler passes these packets to handlers by PacketKind, and Sender gives
 * the sending player's integer ID.
 */
using UnityEngine;

namespace Client.Network.Game
{
    public interface IIncomingPacket
    {
        int Sender { get; }
        int ReadInt();
        long ReadLong();
        float ReadFloat();
        double ReadDouble();
        string ReadString();
        Vector2 ReadVector2();
        Vector3 ReadVector3();
        Vector4 ReadVector4();
        Quaternion ReadQuaternion();
    }
}
