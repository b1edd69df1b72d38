/*
 * The constructor instantiates the bar on the canvas, hidden, with a tracker that places it 80
 * units above its target. Each Update decides whether to show the bar, points the tracker at the
 * avatar's head and sets the fill to the elapsed share of the use time.
 */
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// The bar over the local avatar while it uses an item that shows its progress (a medkit...).
    /// </summary>
    internal class ConsumeProgress
    {
        private readonly HUDView hud;
        private readonly GameObject bar;
        private readonly Image fill;
        private readonly ObjectTrackerForUI tracker;

        public ConsumeProgress(HUDView hud)
        {
            this.hud = hud;
            var barTransform = Object.Instantiate(Resources.Load<Transform>("Prefabs/UI/HUD/ConsumeProgress"), hud.canvas.transform, false);
            bar = barTransform.gameObject;
            fill = barTransform.FindChildComponent<Image>("Fill");
            tracker = new ObjectTrackerForUI(hud.canvas, Camera.main) { Offset = new Vector2(0f, 80f) };
            tracker.SetUITarget((RectTransform)barTransform);
            bar.SetActive(false);
        }

        public void Update()
        {
            var avatar = hud.gameManager.AvatarManager.LocalAvatar;
            // The pattern match also fails when the chosen item's data is not consumable data,
            // keeping the bar hidden.
            var shown = avatar != null && avatar.CurrentState == AvatarController.State.UsingConsumable &&
                        Settings.Instance.itemSettings.Items[avatar.chosenConsumable].data is ConsumableItemData data && data.ShowProgress;
            bar.SetActive(shown);
            if (!shown)
                return;

            tracker.Target = avatar.character.head;
            tracker.Update();
            // InverseLerp clamps to 0..1: a use from 10 to 12 seen at GameTime 11 fills half the
            // bar.
            fill.fillAmount = Mathf.InverseLerp(avatar.consumableUseStartTime, avatar.consumableUseEndTime, hud.gameManager.GameTime);
        }
    }
}
