/*
 * Holds one match's outcome for the lobby: reward, kills, place, time alive, damage and chest.
 */
namespace Client.Lobby
{
    public class MatchResultInfo
    {
        public RewardInfo reward;
        public int killsCount;
        public int place;
        public float lifeTime;
        public int damage;
        public ChestInfo chest;
        public bool haveNoEmptySlots;
    }
}
