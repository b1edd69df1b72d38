using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Using consumables and skills: choosing one, starting its use, placing it. The use's end (cooldown, buffs,
    /// explosions) is the avatar's.
    /// </summary>
    internal class ConsumablesManager
    {
        readonly GameManager gameManager;

        /// <summary>
        /// Counts the consumables whose effect the server applies (medkits); consumeTimer is the time left
        /// until the last one's use ends.
        /// </summary>
        internal int consumeIndex;
        internal float consumeTimer;

        internal ConsumablesManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// The avatar takes the item in hand (to aim it).
        /// </summary>
        internal void UseConsumable(AvatarController avatar, int itemId)
        {
            if (avatar == null)
                return;
            avatar.chosenConsumable = itemId;
            avatar.CurWeaponType = AvatarController.WeaponType.Consumable;
        }

        /// <summary>
        /// The avatar starts using the item in hand.
        /// </summary>
        internal void UseChosenConsumable(AvatarController avatar)
        {
            var consumable = Chosen(avatar);
            avatar.pendingConsumable = avatar.chosenConsumable << 16;
            avatar.UseConsumable(gameManager.GameTime + consumable.Time);
        }

        /// <summary>
        /// The avatar starts using the item in hand on itself (a medkit, a barrage).
        /// </summary>
        internal void Consume(AvatarController avatar)
        {
            UseChosenConsumable(avatar);
            consumeIndex++;
            consumeTimer = Chosen(avatar).Time;
        }

        /// <summary>
        /// The item in hand is put at point: a mine, a turret or a puddle.
        /// </summary>
        internal void SetConsumable(AvatarController avatar, Vector3 point)
        {
            var effect = Chosen(avatar).effect;
            if (effect == ConsumableEffect.Mine || effect == ConsumableEffect.Turret || effect == ConsumableEffect.Puddle)
                gameManager.mineManager.SetMine(point, avatar.chosenConsumable, avatar.id);
        }

        internal void Update()
        {
            consumeTimer -= Time.deltaTime;
        }

        static ConsumableItemData Chosen(AvatarController avatar)
        {
            return (ConsumableItemData)Settings.Instance.itemSettings.Items[avatar.chosenConsumable].data;
        }
    }
}
