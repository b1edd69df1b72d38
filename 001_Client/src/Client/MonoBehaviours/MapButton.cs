using UnityEngine;
using UnityEngine.UI;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The map on the match-searching screen: a click picks the next drop zone (zones are the children of "Labels", from 1).
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class MapButton : MonoBehaviour
    {
        public static int ZoneId = 1;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() => ZoneId = ZoneId % Mathf.Max(1, transform.Find("Labels").childCount) + 1);
        }
    }
}
