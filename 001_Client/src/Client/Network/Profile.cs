/*
 * Plain data of the local player's profile: identity, gold and silver as unsigned counts, chosen
 * character, skills, stats, weekly events, chest slots, linked accounts, rating and characters.
 */
using Client.Game;
using Client.Lobby;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;

namespace Client.Network
{
    /// <summary>
    /// Профиль локального игрока.
    /// </summary>
    public class Profile
    {
        public enum LinkedAccount
        {
            Vk,
        }

        public string id;
        public string displayName;
        public uint gold;
        public uint silver;
        public CharacterType curCharacterType;
        /// <summary>
        /// The skill set, skills inventory, chest slots and linked accounts start as new empty
        /// objects rather than null.
        /// </summary>
        public SkillSet skillSet = new SkillSet();
        public SkillsInventory skillsInventory = new SkillsInventory();
        public ProfileStats Stats { get; set; }
        public WeeklyEventInfo curWeeklyEventInfo;
        public WeeklyEventInfo lastWeeklyEventInfo;
        public ChestSlotsInfo ChestSlotsInfo = new ChestSlotsInfo();
        public LinkedAccount[] linkedAccounts = new LinkedAccount[0];
        public RatingSystemInfo ratingSystemInfo;
        public CharactersInfo charactersInfo;
    }
}
