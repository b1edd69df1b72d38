/*
 * Exposes camera shake and the new-league sound as public methods on a component. Shake duration
 * and strength come from the Inspector, and ShakeCam passes both straight to CameraShake.Shake.
 */
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.MainMenu.UI.NewLeagueWindow
{
    public class NewLeagueWindowHelper : MonoBehaviour
    {
        [SerializeField]
        private float shakeTime;
        [SerializeField]
        private float shakePow;
        public void ShakeCam()
        {
            CameraShake.Shake(shakeTime,shakePow);
        }
        public void PlayNewLeagueSound()
        {
            MainMenuAudioManager.PlayNewLeague();
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.S))
            {
                ShakeCam();
            }
        }
    }
}
