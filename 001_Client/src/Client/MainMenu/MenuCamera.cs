using UnityEngine;

namespace Client.MainMenu
{
    /// <summary>
    /// Камера меню: смотрит на персонажа (в позе поиска матча или нет) или на сундук.
    /// </summary>
    internal class MenuCamera : MonoBehaviour
    {
        public Transform characterPoint;
        public Transform searchingPoint;
        public Transform chestPoint;

        public void LookAtCharacter(bool searching)
        {
            MoveTo(searching ? searchingPoint : characterPoint);
        }

        public void LookAtChest()
        {
            MoveTo(chestPoint);
        }

        private void MoveTo(Transform point)
        {
            transform.position = point.position;
            transform.rotation = point.rotation;
        }
    }
}
