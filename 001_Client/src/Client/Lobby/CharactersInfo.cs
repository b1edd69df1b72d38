/*
 * Wraps the received character list and looks entries up by character type; CharacterInfo is the
 * plain serializable record for one character.
 */
using System;

using Client.Game;
using Client.Network.Lobby;

namespace Client.Lobby
{
    public class CharactersInfo
    {
        _CharactersInfo charactersInfo;
        public CharactersInfo(_CharactersInfo info)
        {
            charactersInfo = info;            
        }

        /// <summary>
        /// Linear scan comparing each entry's int type with the enum's integer value; returns the
        /// first match, or null when no entry has that type.
        /// </summary>
        public CharacterInfo GetCharacterInfo(CharacterType type)
        {
            foreach (var item in charactersInfo.data)
            {
                if(item.type == (int)type)
                {
                    return item;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class CharacterInfo
    {
        public int type;
        public int needCards;
        public int cardsCount;
        public bool isBought;
        public float cardCost;
        public CharacterTypeInfo typeInfo;
    }
}
