using System.Collections.Generic;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.MonoBehaviours;
using Client.Network.Lobby.Skills;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The match's avatars (players and bots): adds, updates and destroys them, finds who a hit struck.
    /// </summary>
    internal class AvatarManager
    {
        internal readonly GameManager gameManager;
        internal readonly List<AvatarController> avatars = new List<AvatarController>();
        readonly Dictionary<int, Stack<Weapon>> weapons = new Dictionary<int, Stack<Weapon>>();

        internal AvatarManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal AvatarController LocalAvatar { get; private set; }

        /// <summary>
        /// -1 when the local player has no living avatar.
        /// </summary>
        internal int LocalAvatarId
        {
            get { return LocalAvatar == null ? -1 : LocalAvatar.id; }
        }

        internal AvatarController GetAvatar(int id)
        {
            return avatars.Find(a => a.id == id);
        }

        /// <summary>
        /// A new avatar replaces the one that had its id (a respawn).
        /// </summary>
        internal AvatarController AddAvatar(int avatarId, int peerId, CharacterType characterType, SkillSet skillSet, int materialVariant)
        {
            var old = GetAvatar(avatarId);
            if (old != null)
            {
                old.Destroy();
                avatars.Remove(old);
            }
            var avatar = new AvatarController(this, characterType);
            avatar.Initialize(avatarId, peerId, skillSet, materialVariant);
            avatars.Add(avatar);
            return avatar;
        }

        internal void SetLocalAvatar(AvatarController avatar)
        {
            LocalAvatar = avatar;
            if (avatar == null)
                return;
            avatar.isLocalAvatar = true;
            avatar.IsEnabledLocalTransformSimulation = true;
        }

        /// <summary>
        /// The avatars this client simulates: its own, its bots; every one in a balance test.
        /// </summary>
        internal bool IsLocal(int avatarId)
        {
            var avatar = GetAvatar(avatarId);
            return gameManager.gameMode == GameManager.GameMode.BalanceTest || avatarId == LocalAvatarId
                || avatar != null && avatar.IsBot && avatar.peerId == gameManager.LocalClientId;
        }

        internal void Update()
        {
            for (int i = 0; i < avatars.Count; i++)
                avatars[i].Update();
        }

        internal void Clear()
        {
            foreach (var avatar in avatars)
                avatar.Destroy();
            avatars.Clear();
            LocalAvatar = null;
        }

        /// <summary>
        /// Whether hitObject is a part of another living avatar. The damage is lessened by the victim's protection
        /// (a shield takes all of it); with applyHit, a hit by an avatar this client simulates goes to the game manager.
        /// </summary>
        internal bool CheckHitAvatar(GameObject hitObject, int shooterId, int weaponId, ref float damage, bool isCritical, out AvatarController victim, bool isMelee, bool applyHit = true)
        {
            var character = hitObject.GetComponentInParent<Character>();
            victim = character == null ? null : character.avatar;
            if (victim == null || victim.id == shooterId || victim.CurrentState == AvatarController.State.Dead)
            {
                victim = null;
                return false;
            }
            damage -= damage * victim.Protection;
            if (hitObject.name == "BoundingSphere")
                damage = 0f;
            if (!applyHit || damage <= 0f || !IsLocal(shooterId))
                return true;

            var item = Settings.Instance.itemSettings.GetItem(weaponId);
            bool buffApplied = item != null && item.buff != BuffType.None;
            if (victim.IsBot)
            {
                var shooter = GetAvatar(shooterId);
                int piercing = shooter == null ? 0 : (int)Mathf.Clamp(shooter.attributes.GetCalculatedValue(AttributeType.ArmorPiercing), 0, 100);
                gameManager.RequestHitBot(victim.id, shooterId, weaponId, (int)damage, piercing, buffApplied);
            }
            else
                gameManager.RequestHitPlayer(shooterId, victim.id, weaponId, (int)damage, buffApplied);
            return true;
        }

        /// <summary>
        /// Whether a living avatar is shooting or striking within radius of position.
        /// </summary>
        internal bool CheckAttackingAvatar(Vector3 position, float radius, out AvatarController attacker)
        {
            attacker = avatars.Find(a => a.Health > 0 && (a.Buttons & (Buttons.Fire | Buttons.Melee)) != 0
                && (a.character.transform.position - position).sqrMagnitude < radius * radius);
            return attacker != null;
        }

        /// <summary>
        /// A weapon model for the item (Prefabs/Weapons/{item name up to '_'}), from the pool when one is free.
        /// </summary>
        internal Weapon PopWeapon(int itemId)
        {
            if (weapons.TryGetValue(itemId, out var pool) && pool.Count > 0)
                return pool.Pop();
            string name = Settings.Instance.itemSettings.Items[itemId].data.name.Split('_')[0];
            var weapon = Object.Instantiate(Resources.Load<Weapon>("Prefabs/Weapons/" + name));
            weapon.ItemId = itemId;
            return weapon;
        }

        internal void PushWeapon(Weapon weapon)
        {
            if (!weapons.TryGetValue(weapon.ItemId, out var pool))
                weapons[weapon.ItemId] = pool = new Stack<Weapon>();
            pool.Push(weapon);
        }
    }
}
