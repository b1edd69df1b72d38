/*
 * Chest opening reply: a status and the reward.
 */
using Client.Lobby;

namespace Client.Network.Responses.Lobby
{
    public class OpenChestResponse : Response
    {
        public enum Status
        {
            Success,
            NotEnoughGold,
            AnotherSessionAccessedChest,
            OtherError,
            /// <summary>
            /// The aliases reuse two values, so Status has only four distinct values.
            /// </summary>
            ConcurrentAccessError = AnotherSessionAccessedChest,
            UnknownError = OtherError,
        }

        public Status status;
        public RewardInfo reward;
    }
}
