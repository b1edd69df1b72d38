// Stand-in for Unity's UI package (UnityEngine.UI.Text): not the engine, only the members the game calls.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
