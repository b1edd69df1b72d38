// Stand-in for Unity's UI package (UnityEngine.UI.Text): not the engine, only the members the game calls.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}
