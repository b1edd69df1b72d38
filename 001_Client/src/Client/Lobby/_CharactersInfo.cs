/*
 * Serializable wrapper holding CharacterInfo entries in its data array.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public class _CharactersInfo
    {
        public CharacterInfo[] data;
    }
}
