/*
 * Shows short timed text notes in a HUD panel, using at most three note slots that are reused in
 * rotation. Each Note pairs a label with a concealer that shows and hides it and a UITimer that
 * calls Hide when its interval ends. ShowMessage takes the next slot, sets its duration, and shows
 * the text. The first slot is the message object already inside the instantiated panel; later
 * slots are cloned from the same child of the prefab asset.
 */
using Client.UI;
using Client.UI.Concealers;
using Client.UI.Concealers.Builders;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Game.HUD
{
    internal class Messenger
    {
        /// <summary>
        /// One message slot; the timer and the concealer both advance from the shared updater
        /// passed in.
        /// </summary>
        private class Note
        {
            private Transform transform;
            private ITextMeshProUGUIAdapter messageLabel;

            private IObjectConcealer concealer;
            private UITimer timer;

            public Note(Transform root, ConcealerBuilder concealerBuilder, IObservable<IUpdatable> timerUpdater)
            {
                transform = root;
                messageLabel = root.GetComponent<ITextMeshProUGUIAdapter>();

                timer = new UITimer(timerUpdater);
                // The timer is created before ShowTime is set, because the setter forwards the
                // value to timer.SetInterval.
                ShowTime = 5f;
                timer.OnTimeElapsed.AddListener(Hide);

                concealerBuilder.TargetObject = transform.gameObject;
                concealer = concealerBuilder.BuildConcealer();
            }

            public float ShowTime
            {
                set
                {
                    // Negative durations are clamped to zero before they reach the timer.
                    if (value < 0f)
                    {
                        value = 0f;
                    }

                    timer.SetInterval(value);
                }
            }

            public bool IsVisible => concealer.IsVisible;

            public void Show(string message)
            {
                messageLabel.Text = message;
                // Moving the note to the last sibling places the newest message after the older
                // ones under its parent.
                transform.SetAsLastSibling();

                concealer.Show();
                timer.Start();
            }

            public void Hide()
            {
                concealer.Hide();
            }
        }



        private Transform notePrefab;
        private Transform contentTransform;

        private IObservable<IUpdatable> updater;

        private List<Note> notes = new List<Note>();

        public readonly Transform transform;

        private ConcealerBuilder concealerBuilder;

        private const int maxNotes = 3;
        private int lastNote;

        public Messenger(HUDView hud, string path)
        {
            var prefab = Resources.Load<Transform>(path);
            // The template is taken from the prefab asset, not from the instance, so clones start
            // from the prefab's own message object.
            notePrefab = prefab.Find("Content/Message");

            transform = UnityEngine.Object.Instantiate(prefab, hud.canvas.transform, false);
            contentTransform = transform.Find("Content");

            concealerBuilder = new AlphaScaleConcealerBuilder(hud);
            updater = hud;
        }

        public void ShowMessage(string message, float time = 5f)
        {
            var note = GetInvisibleNote();
            note.ShowTime = time;
            note.Show(message);
        }

        /// <summary>
        /// Slots are chosen in rotation and IsVisible is not checked. Trace: the first call adds
        /// the panel's own message as slot 0, then clones slot 1 and returns it. The second call
        /// clones slot 2. The third call computes 2+1=3, wraps to 0 and returns the original. The
        /// fourth call returns slot 1.
        /// </summary>
        private Note GetInvisibleNote()
        {
            if (notes.Count == 0)
            {
                notes.Add(new Note(transform.Find("Content/Message"), concealerBuilder, updater));
            }

            int index = -1;

            if(notes.Count < maxNotes)
            {
                notes.Add(InstantiateNewNote());
                index = notes.Count - 1;
            }
            else
            {
                index = lastNote + 1;
                if (index >= maxNotes)
                {
                    index -= maxNotes;
                }
            }

            lastNote = index;

            return notes[index];
        }

        private Note InstantiateNewNote()
        {
            return new Note(UnityEngine.Object.Instantiate(notePrefab, contentTransform, false), concealerBuilder, updater);
        }
    }
}
