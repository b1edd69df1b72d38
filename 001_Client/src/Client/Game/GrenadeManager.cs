/*
 * Launch packs a rolling counter, the owner and the item into a projectile's id, and sets its
 * start time to now plus the item's use time. Update runs each frame and moves every started
 * projectile along its parabola by elapsed game time times the item's speed. It shows a prefab
 * instance for most items; for dash and roll items it moves the owner's character instead. On the
 * owner's local client, passing hits are checked, and Burst applies explosion damage. Launch fills
 * pendingProjectiles, and the thrower's client fills pendingInterruption and pendingDamage;
 * nothing here reads or clears them.
 */
using System.Collections.Generic;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Thrown consumables: a projectile flies its trajectory from its start time (a dash or roll carries its thrower)
    /// and bursts at its end or on what it hits. Damage is reckoned by the client that simulates the thrower.
    /// </summary>
    internal class GrenadeManager
    {
        /// <summary>
        /// A parabola over the ground: at distance s along direction the height above start is (a * s + b) * s.
        /// </summary>
        internal struct Trajectory
        {
            public Vector3 startPosition;
            public Vector3 direction;
            /// <summary>
            /// Ground distance where the flight ends; Update clamps the travelled distance to it
            /// and bursts the projectile once it is reached.
            /// </summary>
            public float distance;
            /// <summary>
            /// With a = -0.1 and b = 1 the height is 0 at s = 0 and s = 10, and peaks at s = 5 with
            /// (-0.5 + 1) * 5 = 2.5.
            /// </summary>
            public float a;
            public float b;
        }

        internal class Projectile
        {
            /// <summary>
            /// Number | (owner + 10) &lt;&lt; 10 | item &lt;&lt; 22, as mines' ids.
            /// </summary>
            public int id;
            /// <summary>
            /// In gameManager.GameTime; Update skips the projectile while GameTime is still before
            /// it.
            /// </summary>
            public float startTime;
            public Trajectory trajectory;
            internal Transform transform;
            /// <summary>
            /// Avatar ids already damaged by passing hits, so Hit damages each avatar once; Burst
            /// does not consult it.
            /// </summary>
            internal readonly List<int> victims = new List<int>();

            internal int ItemId
            {
                // Arithmetic shift, so item ids up to 511 keep the id positive and read back
                // unchanged.
                get { return id >> 22; }
            }

            internal int OwnerId
            {
                // Adding 10 lets owner ids from -10 to 4085 fit the 12-bit field: index 5, owner 3
                // and item 7 give 5 | 13 << 10 | 7 << 22, and here (13) - 10 = 3.
                get { return (id >> 10 & 0xFFF) - 10; }
            }
        }

        /// <summary>
        /// Where a projectile that hit someone stopped, as found on the thrower's local client.
        /// </summary>
        internal struct PendingInterruption
        {
            public int projectileId;
            public Vector3 position;
        }

        /// <summary>
        /// Damage to a non-bot avatar, reckoned on the thrower's client; buff tells whether the
        /// item carries a buff.
        /// </summary>
        internal struct PendingDamage
        {
            public int culprit;
            public int victimAvatar;
            public int itemId;
            public int damage;
            public bool buff;
        }

        /// <summary>
        /// Compared squared against the squared distance to each character's position.
        /// </summary>
        const float HitRadius = 1f;

        /// <summary>
        /// Every projectile, including ones whose start time has not come yet; only Burst removes
        /// entries.
        /// </summary>
        internal readonly List<Projectile> projectiles = new List<Projectile>();
        /// <summary>
        /// Only Launch adds here; projectiles made directly through AddProjectile are not listed.
        /// </summary>
        internal readonly List<Projectile> pendingProjectiles = new List<Projectile>();
        internal readonly List<PendingInterruption> pendingInterruption = new List<PendingInterruption>();
        internal readonly List<PendingDamage> pendingDamage = new List<PendingDamage>();

        readonly GameManager gameManager;
        /// <summary>
        /// Low 10 bits of the next id, wrapping from 1023 to 0, so the same owner and item reuse an
        /// id after 1024 launches.
        /// </summary>
        int index;

        internal GrenadeManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// Throws the item: it leaves when the thrower's use of it ends.
        /// </summary>
        internal void Launch(Trajectory trajectory, int itemId, int ownerId)
        {
            // The cast throws if the item's data is not consumable data.
            var consumable = (ConsumableItemData)Settings.Instance.itemSettings.Items[itemId].data;
            index = (index + 1) & 0x3FF;
            // The projectile waits until the thrower's use of the item ends, consumable.Time
            // seconds from now.
            var projectile = AddProjectile(index | (ownerId + 10) << 10 | itemId << 22, gameManager.GameTime + consumable.Time, trajectory);
            pendingProjectiles.Add(projectile);
        }

        internal Projectile AddProjectile(int id, float startTime, Trajectory trajectory)
        {
            var projectile = new Projectile { id = id, startTime = startTime, trajectory = trajectory };
            var consumable = Consumable(projectile);
            // Dash and roll items get no prefab, so Update moves the owner's character along the
            // trajectory instead.
            if (!consumable.Dash && !consumable.Roll)
            {
                // The prefab name is the item data's name up to its first '_'; the instance stays
                // hidden until Update first places it.
                projectile.transform = Object.Instantiate(Resources.Load<Transform>("Prefabs/Projectiles/" + consumable.name.Split('_')[0]));
                projectile.transform.gameObject.SetActive(false);
            }
            projectiles.Add(projectile);
            return projectile;
        }

        /// <summary>
        /// The projectile stopped at position (it hit someone).
        /// </summary>
        internal void DestroyProjectile(int id, Vector3 position)
        {
            // An unknown or already burst id finds nothing, so a repeated stop is ignored.
            var projectile = projectiles.Find(p => p.id == id);
            if (projectile != null)
                Burst(projectile, position);
        }

        internal void Update()
        {
            // Iterates a copy because Burst removes entries from projectiles inside the loop.
            foreach (var projectile in projectiles.ToArray())
            {
                float time = gameManager.GameTime - projectile.startTime;
                if (time < 0f)
                    continue;
                var consumable = Consumable(projectile);
                var trajectory = projectile.trajectory;
                // For example, 0.5 s at speed 12 gives 6, clamped to a trajectory distance of,
                // say, 10.
                float distance = Mathf.Min(time * consumable.ProjectileSpeed, trajectory.distance);
                var position = PositionAt(trajectory, distance);

                var owner = gameManager.AvatarManager.GetAvatar(projectile.OwnerId);
                if (projectile.transform != null)
                {
                    projectile.transform.gameObject.SetActive(true);
                    projectile.transform.position = position;
                }
                else if (owner != null && owner.Health > 0)
                {
                    // The time the full distance is reached; Dash or Roll gets it and the end
                    // point every frame while the owner is alive.
                    float endTime = projectile.startTime + trajectory.distance / consumable.ProjectileSpeed;
                    var end = PositionAt(trajectory, trajectory.distance);
                    if (consumable.Dash)
                        owner.Dash(endTime, end);
                    else
                        owner.Roll(endTime, end);
                    // If the owner is dead or missing, the character is not moved, but the
                    // projectile still advances and bursts.
                    owner.character.transform.position = position;
                }

                // Hits are checked only on the owner's local client. Hit damages even when
                // StopOnHit is false, and the projectile then flies on; with StopOnHit, the stop
                // point is queued and the projectile bursts there.
                if (consumable.CheckHit && gameManager.AvatarManager.IsLocal(projectile.OwnerId) && Hit(projectile, consumable, position) && consumable.StopOnHit)
                {
                    pendingInterruption.Add(new PendingInterruption { projectileId = projectile.id, position = position });
                    Burst(projectile, position);
                }
                else if (distance >= trajectory.distance)
                    Burst(projectile, position);
            }
        }

        static Vector3 PositionAt(Trajectory trajectory, float distance)
        {
            var position = trajectory.startPosition + trajectory.direction * distance;
            position.y += (trajectory.a * distance + trajectory.b) * distance;
            return position;
        }

        static ConsumableItemData Consumable(Projectile projectile)
        {
            return (ConsumableItemData)Settings.Instance.itemSettings.Items[projectile.ItemId].data;
        }

        // Avatars the projectile passes take its damage once.
        bool Hit(Projectile projectile, ConsumableItemData consumable, Vector3 position)
        {
            bool hit = false;
            foreach (var avatar in gameManager.AvatarManager.avatars)
            {
                // Skips the owner, dead avatars, avatars already hit and any avatar farther than
                // HitRadius.
                if (avatar.id == projectile.OwnerId || avatar.Health <= 0 || projectile.victims.Contains(avatar.id)
                    || (avatar.character.transform.position - position).sqrMagnitude > HitRadius * HitRadius)
                    continue;
                projectile.victims.Add(avatar.id);
                // The plain EffectHealth, truncated to int, with none of the explosive-damage
                // bonus that Burst adds.
                Damage(projectile, consumable, avatar, (int)consumable.EffectHealth);
                hit = true;
            }
            // True only if at least one new avatar was damaged this frame.
            return hit;
        }

        void Damage(Projectile projectile, ConsumableItemData consumable, AvatarController victim, int damage)
        {
            bool buff = consumable.buff != BuffType.None;
            // Bots are requested to be hit at once; other avatars are queued in pendingDamage.
            if (victim.IsBot)
                gameManager.RequestHitBot(victim.id, projectile.OwnerId, projectile.ItemId, damage, 0, buff);
            else
                pendingDamage.Add(new PendingDamage { culprit = projectile.OwnerId, victimAvatar = victim.id, itemId = projectile.ItemId, damage = damage, buff = buff });
        }

        // An exploding projectile hurts whoever is within its radius: bots on the client that simulates them,
        // players and mines on the thrower's.
        void Burst(Projectile projectile, Vector3 position)
        {
            // The projectile is removed and its instance destroyed even when the item does not
            // explode.
            projectiles.Remove(projectile);
            if (projectile.transform != null)
                Object.Destroy(projectile.transform.gameObject);
            var consumable = Consumable(projectile);
            if (consumable.effect != ConsumableEffect.Explosion)
                return;
            int owner = projectile.OwnerId;
            float radius = consumable.EffectRadius;
            gameManager.EffectManager.CreateExplosion(position, radius, owner != gameManager.AvatarManager.LocalAvatarId);
            gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Explosion, position);
            // Runs on every client, before the local-owner check below.
            gameManager.BotManager.ExplodeBots(owner, position, radius, (int)consumable.EffectHealth, consumable.buff,
                consumable.buffAmount, consumable.buffPeriod, consumable.buffTicks, consumable.buffMaxAmount);
            // Mines and non-bot avatars are damaged only on the owner's local client.
            if (!gameManager.AvatarManager.IsLocal(owner))
                return;
            gameManager.mineManager.Explosion(owner, (int)consumable.EffectHealth, position, radius);
            foreach (var avatar in gameManager.AvatarManager.avatars)
            {
                // Bots are skipped because ExplodeBots handled them; the owner is not skipped and
                // can be hurt by its own explosion.
                if (avatar.IsBot || avatar.Health <= 0 || (avatar.character.transform.position - position).sqrMagnitude > radius * radius)
                    continue;
                // An attribute value of 25 gives a bonus of 0.25, so an EffectHealth of 80 deals
                // 100; a value of -150 gives max(0, -40) = 0.
                float bonus = avatar.attributes.GetCalculatedValue(AttributeType.RelativeTakenExplosiveDamageBonus) * 0.01f;
                Damage(projectile, consumable, avatar, Mathf.Max(0, (int)(consumable.EffectHealth * (1f + bonus))));
            }
        }
    }
}
