using System;

namespace Client.Game
{
    /// <summary>
    /// The avatar's pressed buttons (sent in 3 bits, a bot's in 2).
    /// </summary>
    [Flags]
    public enum Buttons
    {
        None = 0,
        Fire = 1,
        LeftMouse = Fire,
        Melee = 2,
        Seat = 4,
    }
}
