/*
 * Plays the chest's show, open and hide clips on one Animation and calls back when the clip stops
 * playing. Each new clip cancels the previous wait, so an earlier callback is dropped. Hide
 * deactivates the object only after its clip ends, and IsVisible changes as soon as Show or Hide
 * is called.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Client.MainMenu
{
    /// <summary>
    /// 3D-сундук: появление, открытие и исчезновение; сообщает о конце анимации.
    /// </summary>
    internal class ChestAnimController : MonoBehaviour
    {
        public Animation chestAnimation;

        public bool IsVisible { get; private set; }

        public void Show(Action onShown)
        {
            IsVisible = true;
            gameObject.SetActive(true);
            Play("ShowChest", onShown);
        }

        public void Open(Action onOpened)
        {
            Play("OpenChest", onOpened);
        }

        public void Hide(Action onHidden)
        {
            IsVisible = false;
            Play("HideChest", () =>
            {
                gameObject.SetActive(false);
                onHidden?.Invoke();
            });
        }

        private void Play(string clip, Action onFinished)
        {
            // Cancels any pending wait, so only the latest clip's callback runs.
            StopAllCoroutines();
            chestAnimation.Play(clip);
            StartCoroutine(WaitForEnd(onFinished));
        }

        private IEnumerator WaitForEnd(Action onFinished)
        {
            // Waits at least one frame before checking, so isPlaying reflects the clip just
            // started.
            do yield return null;
            while (chestAnimation.isPlaying);
            onFinished?.Invoke();
        }
    }
}
