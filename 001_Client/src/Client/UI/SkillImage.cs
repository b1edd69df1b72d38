using UnityEngine;

namespace Client.UI
{
    /// <summary>
    /// Иконка скила.
    /// </summary>
    public class SkillImage : MonoBehaviour
    {
    }
}
