/*
 * Plain data for one match participant: peer id, name, character type, skill set, and kill, death
 * and life counts, with no logic.
 */
using Client.Game;
using Client.Network.Lobby.Skills;

namespace Client.Network
{
    /// <summary>
    /// Участник матча.
    /// </summary>
    public class PlayerInfo
    {
        public int peerId;
        public string name;
        public CharacterType characterType;
        public SkillSet skillSet;
        public int kills;
        public int deaths;
        public int lives;
    }
}
