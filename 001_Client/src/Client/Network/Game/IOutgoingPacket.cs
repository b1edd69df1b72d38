/*
 * Writes typed values into a packet, then sends it. Packets come from IGameNetwork.CreatePacket
 * with a fixed Kind, and each Write method has a matching Read in IIncomingPacket. Send and
 * SendWithoutDispose are two separate ways to finish a packet.
 */
using UnityEngine;

namespace Client.Network.Game
{
    public interface IOutgoingPacket
    {
        PacketKind Kind { get; }
        void Send();
        void SendWithoutDispose();

        void WriteInt(int value);
        void WriteLong(long value);

        void WriteFloat(float value);
        void WriteDouble(double value);

        void WriteString(string value);

        void WriteVector2(Vector2 value);
        void WriteVector3(Vector3 value);
        void WriteVector4(Vector4 value);

        void WriteQuaternion(Quaternion value);
    }
}
