using Client.UI;
using UnityEngine;

namespace Client.Game.HUD
{
    /// <summary>
    /// Frames per second over each half second and, in a network match, the ping.
    /// </summary>
    public class FPSCounter : MonoBehaviour
    {
        internal GameManager gameManager;

        int frames;
        float startTime;

        void Update()
        {
            frames++;
            if (Time.unscaledTime - startTime < 0.5f)
                return;
            var text = "FPS " + Mathf.RoundToInt(frames / (Time.unscaledTime - startTime));
            var match = gameManager as MultiplayerGameManager;
            if (match != null)
                text += " PING " + Mathf.RoundToInt(match.Latency * 2000) + " ms";
            GetComponent<ITextMeshProUGUIAdapter>().Text = text;
            frames = 0;
            startTime = Time.unscaledTime;
        }
    }
}
