namespace Client.Game.Vehicle
{
    /// <summary>
    /// The driver's input: throttle and steer are -1, 0 or 1. Sent to the others packed in an int.
    /// </summary>
    internal class VehicleControls
    {
        internal int throttle;
        internal int steer;
        internal bool brake;

        internal int SaveToInt()
        {
            return (throttle + 1) | (steer + 1) << 2 | (brake ? 1 : 0) << 4;
        }

        internal void LoadFromInt(int value)
        {
            throttle = (value & 3) - 1;
            steer = (value >> 2 & 3) - 1;
            brake = (value >> 4 & 1) != 0;
        }
    }
}
