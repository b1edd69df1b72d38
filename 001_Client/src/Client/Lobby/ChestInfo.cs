using System;

namespace Client.Lobby
{
    /// <summary>
    /// Сундук: имя, время вскрытия и содержимое.
    /// </summary>
    [Serializable]
    public struct ChestInfo
    {
        public string name;
        public float crackingTime;
        public RewardInfo reward;
    }
}
