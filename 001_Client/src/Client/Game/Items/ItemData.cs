using UnityEngine;

namespace Client.Game.Items
{
    /// <summary>
    /// Предмет игры (оружие, броня, расходник, скил): общая часть данных.
    /// </summary>
    public class ItemData : ScriptableObject
    {
    }
}
