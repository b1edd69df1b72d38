/*
 * Serializable data for a character type, made up of an array of passive abilities. Each ability
 * stores an integer type and two float quantities, one absolute and one relative.
 */
using System;

namespace Client.Network.Lobby
{
    [Serializable]
    public struct CharacterTypeInfo
    {
        public PassiveAbilityInfo[] passiveAbilities;

        [Serializable]
        public struct PassiveAbilityInfo
        {
            public int type;
            public float quantityAbsolute;
            public float quantityRelative;
        }
    }
}
