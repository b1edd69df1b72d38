using UnityEngine;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// Фон меню: один при показанном 3D-персонаже, другой без него.
    /// </summary>
    internal class Background : MonoBehaviour
    {
        public GameObject characterBackground;
        public GameObject noCharacterBackground;

        public void SetType(BackType type)
        {
            characterBackground.SetActive(type == BackType.Character);
            noCharacterBackground.SetActive(type == BackType.NoCharacter);
        }
    }
}
