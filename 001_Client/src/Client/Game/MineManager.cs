/*
 * Runs the client-side lifecycle of placed mines, turrets and puddles. SetMine (local placement)
 * and AddMine (ids received from elsewhere) take pooled instances. Update advances each one every
 * frame through a state machine, and DestroyMine returns it to the pool of its base item, either
 * at once or after a fade. Update triggers detonation by proximity or timer, periodic puddle
 * damage and turret shooting through TurretUpdate. Explosion damage to players, warning times and
 * newly placed mines are collected in the pendingDamage, pendingMineExplosion and pendingMines
 * lists rather than applied here. Hits on mines are forwarded to GameManager as requests.
 */
using System.Collections.Generic;
using Client.Game.Attributes;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
	class MineManager
	{
		/// <summary>
		/// Absent is the arming phase after placement. Mines go Absent, Active, Warning; turrets go
		/// Absent, Sleeping, Turret; puddles go Absent, Puddle.
		/// </summary>
		internal enum MineState
		{
			Absent,
			Active,
			Warning,
			Sleeping,
			Turret,
			Puddle,
		}

		internal class Mine
		{
			public MineState state = MineState.Absent;

			public int id;
			public int peer;
			public int item;
			public float startTime;
			public Transform transform;
			public GameObject invisibleEffect, visibleEffect;
			public GameObject activationEffect;
			public GameObject detonationEffect;
			public float nextShotTime;
			public AttributesContainer attributes;
			public int health;
			public bool isVisible;
			public bool visibleInFog;
			public GameObject progressObject;
			public Material progressMaterial;
			public ParticleSystem wave;
			public float fadeTimer;
			/// <summary>
			/// Large default kept until a state sets a real time; InstantiateMine restores this
			/// same value when an instance is reused.
			/// </summary>
			public float explosionTime = 1000000f;
		}

		readonly GameManager gameManager;
		/// <summary>
		/// Indexed by base item id; only consumable mine, turret or puddle items that are their own
		/// base item get a stack.
		/// </summary>
		readonly Stack<Mine>[] minePool;

		internal readonly List<Mine> mines;

		/// <summary>
		/// Counter whose low 10 bits become the per-placement part of a mine id.
		/// </summary>
		int index;
		/// <summary>
		/// Mines destroyed while their item has a ProjectileFadeTime stay visible in this list
		/// until their timer runs out, then go back to the pool.
		/// </summary>
		readonly List<Mine> minesToFade = new List<Mine>(16);

		internal MineManager(GameManager gameManager)
		{
			this.gameManager = gameManager;

			// Iterating downward makes the first qualifying item the highest id, so the array is
			// allocated once at a size that fits all of them. Each pool starts with one hidden,
			// preloaded instance.
			for(int itemId = Settings.Instance.itemSettings.Items.Length - 1; itemId >= 0; --itemId)
			{
				var item = Settings.Instance.itemSettings.Items[itemId];
				if(item.data.slot != SlotType.Consumables || item.baseItem != itemId)
				{
					continue;
				}
				var consumableData = (ConsumableItemData)item.data;
				if(consumableData.effect != ConsumableEffect.Mine
					&& consumableData.effect != ConsumableEffect.Turret
					&& consumableData.effect != ConsumableEffect.Puddle)
				{
					continue;
				}

				if(minePool == null)
				{
					minePool = new Stack<Mine>[itemId + 1];
				}
				var pool = new Stack<Mine>();
				minePool[itemId] = pool;
				var mine = LoadMine(item.data);
				mine.transform.gameObject.SetActive(false);
				pool.Push(mine);
			}

			mines = new List<Mine>();
			pendingDamage = new List<PendingDamage>();
			pendingMineExplosion = new List<PendingExplosion>();
			pendingMines = new List<Mine>();
		}

		internal void Update()
		{
			// Counting down lets RemoveAt drop finished entries without skipping the next one.
			for (int m = minesToFade.Count-1; m >= 0; --m)
			{
				var mine = minesToFade[m];
				mine.fadeTimer -= Time.deltaTime;
				if (mine.fadeTimer <= 0) {
					mine.activationEffect.gameObject.SetActive(false);
					mine.detonationEffect.gameObject.SetActive(false);
					mine.transform.gameObject.SetActive(false);
					var item = Settings.Instance.itemSettings.Items[mine.item];
					minePool[item.baseItem].Push(mine);
					minesToFade.RemoveAt(m);
				}
			}

			// Reverse order matters because DestroyMine moves the last mine into the removed slot,
			// and that mine has already been visited this frame.
			for(int mineIndex = mines.Count - 1; mineIndex >= 0; --mineIndex)
			{
				var mine = mines[mineIndex];
				var item = Settings.Instance.itemSettings.Items[mine.item];
				var consumable = (ConsumableItemData)item.data;

				switch(mine.state)
				{
					case MineState.Absent:
						if (consumable.effect == ConsumableEffect.Turret) {
							if (mine.startTime <= gameManager.GameTime)
							{
								// Once armed, the turret sleeps for EffectDelay more seconds
								// before it starts shooting.
								mine.state = MineState.Sleeping;
								mine.startTime = gameManager.GameTime + consumable.EffectDelay;
							} else {
								// Progress falls from 1 to 0 as startTime approaches. With Time 3
								// and 1.5 s left it is 0.5, so wave is 1: child 0 shows (wave < 2)
								// while its first child stays hidden (wave < 1).
								var progress = (mine.startTime - gameManager.GameTime) / consumable.Time;
								if (progress > 0 && progress < 1) {
									var angle = progress * Mathf.PI * 2;
									var sin = Mathf.Sin(angle);
									var cos = Mathf.Cos(angle);
									mine.progressMaterial.SetVector("_Progress", new Vector4(sin, cos));
								}
								int wave = (int)(progress * 3);
								mine.transform.gameObject.SetActive(true);
								mine.transform.GetChild(0).localRotation = new Quaternion(0, 0, 0.2588190f, 0.9659258f);
								mine.transform.GetChild(0).gameObject.SetActive(wave < 2);
								mine.transform.GetChild(0).GetChild(0).gameObject.SetActive(wave < 1);
							}
						} else if (consumable.effect == ConsumableEffect.Puddle) {
							// Setting explosionTime to now makes the puddle deal its first damage
							// on the next Puddle tick.
							mine.state = MineState.Puddle;
							mine.startTime = mine.explosionTime = gameManager.GameTime;
						} else {
							// The owner always sees their own mine, and others see it only when
							// isVisible is set. The visible model appears only for a visible mine
							// seen by its owner.
							var isVisible = mine.isVisible && mine.peer == gameManager.AvatarManager.LocalAvatarId;

							mine.invisibleEffect?.SetActive(!isVisible);
							mine.visibleEffect?.SetActive(isVisible);
							mine.transform.gameObject.SetActive(mine.isVisible || (mine.peer == gameManager.AvatarManager.LocalAvatarId));
							mine.activationEffect.SetActive(mine.isVisible || (mine.peer == gameManager.AvatarManager.LocalAvatarId));
							if (mine.startTime <= gameManager.GameTime)
							{
								mine.state = MineState.Active;
							}
						}
						break;
					case MineState.Active:
						{
							// test who is close
							var isVisible = mine.isVisible && mine.peer == gameManager.AvatarManager.LocalAvatarId;
							mine.invisibleEffect?.SetActive(!isVisible);
							mine.visibleEffect?.SetActive(isVisible);
							mine.transform.gameObject.SetActive(mine.isVisible || (mine.peer == gameManager.AvatarManager.LocalAvatarId));
							mine.activationEffect.SetActive(mine.isVisible || (mine.peer == gameManager.AvatarManager.LocalAvatarId));
							bool destroyed = false;
							for(int i = 0; i < gameManager.AvatarManager.avatars.Count; ++i)
							{
								var avatar = gameManager.AvatarManager.avatars[i];
								if(avatar.CurrentState == AvatarController.State.Dead || avatar.Health <= 0)
								{
									continue;
								}
								// A player's own mine ignores them unless Keypad5 is pressed this
								// frame.
								if (avatar.id == mine.peer && !Input.GetKeyDown(KeyCode.Keypad5))
								{
									continue;
								}
								var delta = mine.transform.position - avatar.character.transform.position;
								var distanceSqr = delta.sqrMagnitude;
								// Warning uses the smaller of the blast radius and the configured
								// warning range. The detonationRange test comes first and
								// detonates immediately.
								var warningDistance =  Mathf.Min(consumable.EffectRadius, Settings.Instance.mineSettings.warningRange);
								if (distanceSqr < Settings.Instance.mineSettings.detonationRange * Settings.Instance.mineSettings.detonationRange) {
									DestroyMine(mineIndex, true);
									destroyed = true;
									ExplodeMine(mine, consumable);
									break;
								} else {
									// Once the state is Warning, later avatars in this loop cannot
									// restart the timer; the timer is also reported through
									// AddPendingExplosion.
									if (mine.state != MineState.Warning && distanceSqr < warningDistance * warningDistance) {
										mine.state = MineState.Warning;
										mine.explosionTime = gameManager.GameTime + consumable.EffectDelay;
										mine.transform.gameObject.SetActive(true);
										mine.detonationEffect.SetActive(true);
										mine.activationEffect.SetActive(false);
										AddPendingExplosion(mine.id, mine.explosionTime);
									}
								}
							}
							// DestroyMine has already run, so the owner check below must not touch
							// this index again.
							if (destroyed)
							{
								continue; // mine destroyed already
							}
						}
						break;
					case MineState.Warning:
						mine.detonationEffect.SetActive(true);
						mine.activationEffect.SetActive(false);
						// Detonates at the stored explosionTime, whoever is still nearby.
						if (mine.explosionTime <= gameManager.GameTime)
						{
							DestroyMine(mineIndex,true);
							ExplodeMine(mine, consumable);
							continue;
						}
						break;
					case MineState.Sleeping:
						mine.progressObject.SetActive(false);
						if (mine.startTime <= gameManager.GameTime)
						{
							mine.state = MineState.Turret;
						} else
						{
							var remaining = mine.startTime - gameManager.GameTime;
							// In the last half second the tilt is lerped away with t = remaining *
							// 2: fully tilted at 0.5 s left, level at 0.
							if (remaining <= 0.5f) {
								mine.transform.GetChild(0).localRotation = Quaternion.Lerp(Quaternion.identity, new Quaternion(0, 0, 0.2588190f, 0.9659258f), 
												remaining * 2f);
							}
						}
						break;
					case MineState.Turret:
						mine.wave.gameObject.SetActive(true);
						var endTime = mine.startTime + consumable.EffectDuration;
						// The turret ends when its duration has passed or its health is exactly
						// zero.
						if (endTime < gameManager.GameTime || mine.health == 0)
						{
							DestroyMine(mineIndex, true);
							continue;
						}
						// In the final 3 seconds the lights swap from activation to detonation.
						if (endTime - 3 < gameManager.GameTime)
						{
							mine.activationEffect.SetActive(false);
							mine.detonationEffect.SetActive(true);
						} else
						{
							mine.activationEffect.SetActive(true);
							mine.detonationEffect.SetActive(false);
						}
						TurretUpdate(mine);
						break;
					case MineState.Puddle:
						// Puddles are removed without the explosion effect; while alive they deal
						// damage every DelayAfterUsage seconds.
						if (mine.startTime + consumable.EffectDuration < gameManager.GameTime)
						{
							DestroyMine(mineIndex);
							continue;
						}
						else
						{
							mine.activationEffect.SetActive(true);
							if (mine.explosionTime < gameManager.GameTime)
							{
								ExplodeMine(mine, consumable);
								mine.explosionTime = gameManager.GameTime + consumable.DelayAfterUsage;
							}
						}
						break;
				}

				// A mine with an owner id above zero is removed when its owner is gone or dead. It
				// is also removed when it is still arming and its owner is no longer using a
				// consumable.
				if (mine.peer > 0) {
					AvatarController minesOwner = gameManager.AvatarManager.GetAvatar(mine.peer);
					if (minesOwner == null
						|| minesOwner.CurrentState == AvatarController.State.Dead
						|| (minesOwner.CurrentState != AvatarController.State.UsingConsumable && mine.state == MineState.Absent))
					{
						DestroyMine(mineIndex);      // avatar removed from the game
					}
				}
			}
		}

		void ExplodeMine(Mine mine, ConsumableItemData consumable)
		{
			// Bots are skipped here; BotManager.ExplodeBots damages them separately with the base
			// damage and the buff values.
			foreach (var avatar in gameManager.AvatarManager.avatars)
			{
				if (avatar.IsBot) {
					continue;
				}
				var sqrDist = (mine.transform.position - avatar.character.transform.position).sqrMagnitude;
				if (sqrDist < consumable.EffectRadius * consumable.EffectRadius)
				{
					// The attribute is a percentage. EffectHealth 40 with 25 gives bonus 0.25,
					// additional 10 and damage 50; negative totals clamp to 0.
					float bonus = avatar.attributes.GetCalculatedValue(AttributeType.RelativeTakenExplosiveDamageBonus) * 0.01f;
					var additionalDamage = bonus * (int)consumable.EffectHealth;
					var damage = consumable.EffectHealth + additionalDamage;
					damage = Mathf.Clamp(damage, 0, damage);
					// Damage is only queued here.
					pendingDamage.Add(new PendingDamage {
						culpritPeer = mine.peer,
						victimPeer = avatar.id,
						weaponId = mine.item,
						damage = (int)damage,
						buffApplied = consumable.buff != Buffs.BuffType.None
					});
				}
			}
			gameManager.BotManager.ExplodeBots(mine.peer, mine.transform.localPosition, 
				consumable.EffectRadius, (int)consumable.EffectHealth, consumable.buff, 
				consumable.buffAmount, consumable.buffPeriod, consumable.buffTicks, consumable.buffMaxAmount);
		}

		/// <summary>
		/// visualEffect asks for the explosion effect and, for mines visible in fog, an explosion
		/// noise, but only when the item has no fade time.
		/// </summary>
		void DestroyMine(int mineIndex, bool visualEffect = false) {
			var mine = mines[mineIndex];
			mine.activationEffect.gameObject.SetActive(false);
			mine.detonationEffect.gameObject.SetActive(false);
			mine.transform.gameObject.SetActive(false);
			var item = Settings.Instance.itemSettings.Items[mine.item];
			var consumable = (ConsumableItemData)item.data;
			if (visualEffect && consumable.ProjectileFadeTime <= 0) {
				gameManager.EffectManager.CreateExplosion(mine.transform.localPosition, consumable.EffectRadius, mine.peer != gameManager.AvatarManager.LocalAvatarId);
				if (mine.visibleInFog) {
					gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Explosion, mine.transform.position);
				}
			}
			// Fading mines stay shown with their detonation effect until Update's fade loop
			// returns them to the pool.
			if (consumable.ProjectileFadeTime > 0) {
				mine.detonationEffect.gameObject.SetActive(true);
				mine.transform.gameObject.SetActive(true);
				mine.fadeTimer = consumable.ProjectileFadeTime;
				minesToFade.Add(mine);
			} else {
				minePool[item.baseItem].Push(mine);
			}
			// Swap-remove: the last mine takes this slot, so list order is not kept.
			mines[mineIndex] = mines[mines.Count - 1];
			mines.RemoveAt(mines.Count - 1);
		}

		/// <summary>
		/// Keeps one entry per mine id; a repeated id keeps the earlier of the two times.
		/// </summary>
		void AddPendingExplosion(int mineId, float explosionTime) {
			for(int i = 0; i < pendingMineExplosion.Count; ++i) {
				if (pendingMineExplosion[i].mineId == mineId) {
					if (pendingMineExplosion[i].explosionTime > explosionTime) {
						pendingMineExplosion[i] = new PendingExplosion {
								mineId = mineId,
								explosionTime = explosionTime,
							};
					}
					return; // already added
				}
			}
			pendingMineExplosion.Add(new PendingExplosion {
					mineId = mineId,
					explosionTime = explosionTime,
				});
		}

		/// <summary>
		/// The wave scale equals the turret range: WeaponRange from the item's modifiers plus the
		/// owner's item modifier range, so 8 + 2 gives a scale of 10.
		/// </summary>
		void SetTurretRange(Mine mine) {
			var item = Settings.Instance.itemSettings.Items[mine.item];
			var consumable = (ConsumableItemData)item.data;
			if (consumable.effect == ConsumableEffect.Turret) {
				var value = mine.attributes.GetCalculatedValue(AttributeType.WeaponRange);

				ItemModifier modifier = null;
				var avatar = gameManager.AvatarManager.GetAvatar(mine.peer);
				if (avatar != null && avatar.GetItemModifier(mine.item, out modifier)) {
					value += modifier.range;
				}

				mine.wave.transform.localScale = new Vector3(value, value, value);
			}
		}

		internal void SetMine(Vector3 position, int itemId, int avatarId)
		{
			var mine = InstantiateMine(itemId);
			var consumable = (ConsumableItemData)Settings.Instance.itemSettings.Items[itemId].data;
			// Packs the id: low 10 bits hold the counter, the next 12 bits hold avatarId + 10, and
			// the item id starts at bit 22. Index 5, avatar 3 and item 2 give 5 | 13312 | 8388608
			// = 8401925.
			mine.id = (++index & 1023) | ((avatarId + 10) << 10) | (itemId << 22);
			mine.startTime = gameManager.GameTime + consumable.Time;
			mine.item = itemId;
			mine.peer = avatarId;
			if (consumable.effect == ConsumableEffect.Turret) {
				mine.health = 50;
			}
			mine.transform.localPosition = position;
			mine.isVisible = consumable.Skill || consumable.effect == ConsumableEffect.Puddle;
			mines.Add(mine);
			// Only locally placed mines are queued in pendingMines.
			pendingMines.Add(mine);
			SetTurretRange(mine);

			if (mine.wave) {
				var main = mine.wave.main;
				// The wave tint is green for the local player's turret and red for anyone else's.
				if (avatarId == gameManager.AvatarManager.LocalAvatarId) {
					main.startColor = new Color(0, 1, 0, 0.2f);
				} else {
					main.startColor = new Color(1, 0, 0, 0.2f);
				}
				mine.wave.gameObject.SetActive(false);
				mine.progressObject.SetActive(true);
			}
		}

		internal void AddMine(int mineId, float startTime, Vector3 position)
		{
			// Duplicate ids are ignored, so the same mine can arrive again without creating a
			// second instance.
			foreach(var m in mines) {
				if (m.id == mineId) {
					return;        // already added
				}
			}
			// Reverses SetMine's packing: 8401925 >> 22 gives item 2, and bits 10 to 21 hold 13,
			// giving owner 3.
			int itemId = mineId >> (10 + 12), ownerId = ((mineId >> 10) & ((1 << 12) - 1)) - 10;

			var mine = InstantiateMine(itemId);
			mine.id = mineId;
			mine.startTime = startTime;
			mine.item = itemId;
			mine.peer = ownerId;
			mine.transform.localPosition = position;
			var consumable = (ConsumableItemData)Settings.Instance.itemSettings.Items[itemId].data;
			if (consumable.effect == ConsumableEffect.Turret) {
				mine.health = 50;
			}
			mine.isVisible = consumable.Skill || consumable.effect == ConsumableEffect.Puddle;
			mines.Add(mine);
			SetTurretRange(mine);

			if (mine.wave) {
				var main = mine.wave.main;
				// Always red, with the progress indicator hidden, unlike SetMine.
				main.startColor = new Color(1, 0, 0, 0.2f);
				mine.wave.gameObject.SetActive(false);
				mine.progressObject.SetActive(false);
			}
		}

		Mine LoadMine(ItemData itemData) {
			// The prefab path drops everything from the first underscore, so items sharing a
			// prefix share a prefab; puddle items then append "_puddle".
			var path = "Prefabs/" + itemData.name;
			var index = path.IndexOf('_');
			if (index > 0) {
				path = path.Substring(0, index);
			}
			var consumableData = itemData as ConsumableItemData;
			if (consumableData != null && consumableData.effect == ConsumableEffect.Puddle) {
				path += "_puddle";
			}
			var transform = UnityEngine.Object.Instantiate(Resources.Load<Transform>(path));
			transform.gameObject.name = itemData.name;

			var attributes = new AttributesContainer();
			attributes.AddModifiers(itemData);

			// Prefabs without Activation or Detonation children fall back to the tower's green and
			// red lights; one of each must exist, because their GameObjects are read below.
			var activation = transform.Find("Activation");
			if (activation == null) {
				activation = transform.Find("Tower/Green_Light");
			}
			var detonation = transform.Find("Detonation");
			if (detonation == null) {
				detonation = transform.Find("Tower/Red_Light");
			}
			GameObject invisibleEffect = null;
			var model = transform.Find("model");
			if (model != null) {
				invisibleEffect = model.gameObject;
				// The shader vector starts at (0, 1), the same sin and cos pair the turret arming
				// code yields at progress 0 or 1.
				var material = model.GetComponentInChildren<ParticleSystem>()?.GetComponent<ParticleSystemRenderer>()?.material;
				if (material != null) {
					material.SetVector("_Progress", new Vector4(0, 1));
				}
			}
			GameObject visibleEffect = null;
			var model_visible = transform.Find("model_visible");
			if (model_visible != null) {
				visibleEffect = model_visible.gameObject;
			}
			var progress = transform.Find("Progress")?.gameObject;
			Material progressMaterial = null;
			if (progress)
			{
				var renderer = progress.GetComponent<Renderer>();
				progressMaterial = renderer.material;
				progress.gameObject.SetActive(false);
			}

			var wave = transform.Find("Wave");
			if (wave)
			{
				wave.gameObject.SetActive(false);
			}

			var mine = new Mine {
				transform = transform,

				activationEffect = activation.gameObject,
				detonationEffect = detonation.gameObject,

				invisibleEffect = invisibleEffect,
				visibleEffect = visibleEffect,

				progressObject = progress,
				progressMaterial = progressMaterial,
			};
			mine.wave = wave?.GetComponent<ParticleSystem>();
			mine.attributes = attributes;

			mine.activationEffect.SetActive(false);
			mine.detonationEffect.SetActive(false);
			invisibleEffect?.SetActive(false);
			visibleEffect?.SetActive(false);
			return mine;
		}

		/// <summary>
		/// Pops a pooled instance and resets only its state and explosionTime; other fields keep
		/// their earlier values unless the caller overwrites them. An empty stack makes a fresh
		/// instance from the base item's data.
		/// </summary>
		Mine InstantiateMine(int itemId)
		{
			var baseItem = Settings.Instance.itemSettings.Items[itemId].baseItem;
			var stack = minePool[baseItem];
			if (stack.Count > 0)
			{
				var mine = stack.Pop();
				mine.transform.gameObject.SetActive(true);
				mine.state = MineState.Absent;
				mine.explosionTime = 1000000f;
				return mine;
			}
			else
			{
				var itemData = Settings.Instance.itemSettings.Items[baseItem].data;
				return LoadMine(itemData);
			}
		}

		/// <summary>
		/// Matches the hit object by instance id against mines not owned by the shooter. Only the
		/// local shooter sends a hit request, but a match returns true for any shooter.
		/// </summary>
		internal bool ProcessHit(GameObject hitObject, int shooterId, float damage)
		{
			foreach(var mine in mines)
			{
				if(mine.peer != shooterId && hitObject.GetInstanceID() == mine.transform.gameObject.GetInstanceID())
				{
					if (shooterId == gameManager.AvatarManager.LocalAvatarId)
					{
						gameManager.RequestMineHit(mine.id, shooterId, (int)damage);
					}
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Requests a hit for every mine within the radius, with no owner filter, comparing local
		/// positions.
		/// </summary>
		internal void Explosion(int shooterId, int damage, Vector3 position, float radius) {
			var sqrRadius = radius * radius;
			for(var i = 0; i < mines.Count; i += 1) {
				var mine = mines[i];
				if ((mine.transform.localPosition - position).sqrMagnitude <= sqrRadius) {
					gameManager.RequestMineHit(mine.id, shooterId, damage);
				}
			}
		}

		void TurretUpdate(Mine mine)
		{
			// Uses Time.time rather than game time. Early returns leave nextShotTime unchanged, so
			// the turret tries again next frame.
			if (mine.nextShotTime <= Time.time)
			{
				// Targets are searched from one unit above the turret base.
				if(!gameManager.inputManager.BestTargetWithoutCam(mine.transform.position + new Vector3(0, 1, 0), mine.peer, out Vector3 lookDirection, out Vector3 targetPosition)) {
				  return;
				}

				var range = mine.attributes.GetCalculatedValue(AttributeType.WeaponRange);
				ItemModifier modifier = null;
				var avatar = gameManager.AvatarManager.GetAvatar(mine.peer);
				if (avatar != null && avatar.GetItemModifier(mine.item, out modifier)) {
					range += modifier.range;
				}

				if (Vector3.Distance(mine.transform.position, targetPosition) > range) {
					return;
				}

				var xTurret = mine.transform.GetChild(0);

				lookDirection.y = 0;
				xTurret.localRotation = Quaternion.LookRotation(lookDirection);
				// The muzzle is the second-to-last child of the rotating part, and the shell
				// ejector is the last child.
				var muzzle = xTurret.GetChild(xTurret.childCount - 2);
				var sound = muzzle.GetComponent<AudioSource>();
				if(sound != null && sound.gameObject.activeInHierarchy)
				{
					sound.Play();
				}
				var emptyBullets = xTurret.GetChild(xTurret.childCount - 1);

				var effectManager = gameManager.EffectManager;
				var muzzlePosition = muzzle.position;
				var turretRotation = xTurret.localRotation;
				if (mine.transform.gameObject.activeSelf)
				{
					effectManager.Emit("Weapons/Minigun/Muzzleflash", muzzlePosition, turretRotation);
					effectManager.Emit("Weapons/Minigun/Empty_Bullets", emptyBullets.position, emptyBullets.rotation);
				}

				var srcPos = muzzlePosition;
				var spread = mine.attributes.GetCalculatedValue(AttributeType.WeaponSpread);
				var dir = lookDirection.normalized;
				dir = AvatarController.CalculateBulletDirection(dir, spread);
				Vector3 hitPosition;
				// The ray starts 1.5 units behind the muzzle along the spread-adjusted direction.
				if(Physics.Raycast(srcPos - dir * 1.5f, dir, out RaycastHit hit, range, AvatarController.hitMask))
				{
					hitPosition = hit.point;
					Vector3 position = hit.point;
					Quaternion hitQuaternion = Quaternion.LookRotation(hit.normal);
					var physicsMaterial = hit.collider.sharedMaterial;
					gameManager.GameAudioManager.PlayHitSound(physicsMaterial == null ? null : physicsMaterial.name, hit.point);

					var avatarController = gameManager.AvatarManager.GetAvatar(mine.peer);
					// Damage and hit handling run only when the turret's owner is the local
					// player; other clients only show effects.
					if (gameManager.AvatarManager.LocalAvatar != null && avatarController != null && avatarController.peerId == gameManager.AvatarManager.LocalAvatar.peerId)
					{
						var shooterDamage = mine.attributes.GetCalculatedValue(AttributeType.WeaponBulletDamage);
						// CriticalDamageChance is a percentage compared with Random.value, so 20
						// gives a 0.2 chance. The modifier is also a percentage, so 150 multiplies
						// damage by 1.5.
						bool critical = mine.attributes.GetCalculatedValue(AttributeType.CriticalDamageChance) * 0.01f >= UnityEngine.Random.value;
						if (critical)
						{
							shooterDamage *= mine.attributes.GetCalculatedValue(AttributeType.CriticalDamageModifier) * 0.01f;
						}

						if (gameManager.AvatarManager.CheckHitAvatar(hit.collider.gameObject, mine.peer, mine.item, ref shooterDamage, critical, out AvatarController victim, false))
						{
							effectManager.EmitFromPool("Meat", position, hitQuaternion);

							// The piercing share ignores armor and the rest counts only above
							// armor: 30 damage, 20% piercing and armor 10 give 6 + (24 - 10) = 20
							// on the label.
							var piercing = mine.attributes.GetCalculatedValue(AttributeType.ArmorPiercing) * 0.01f;
							float bonusDamage = shooterDamage * piercing;
							float pierceDamage = shooterDamage - bonusDamage;
							int victimArmor = victim.Armor;
							if (pierceDamage > victimArmor)
							{
								bonusDamage += pierceDamage - victimArmor;
							}
							if (mine.peer == gameManager.AvatarManager.LocalAvatarId)
							{
								effectManager.CreateDamageLabel(gameManager.AvatarManager.LocalAvatar.character.transform.position, position, (int)bonusDamage, critical);
							}
						} else
						{
							if (gameManager.VehicleManager.ProcessVehicleHit(hit.collider.gameObject, gameManager.AvatarManager.LocalAvatarId, (int)shooterDamage))
							{
								effectManager.Emit(EffectManager.EffectType.Dust, position, hitQuaternion, 4);
								effectManager.Emit(EffectManager.EffectType.Concrete, position, hitQuaternion, 5);
							} else if (gameManager.mineManager.ProcessHit(hit.collider.gameObject, gameManager.AvatarManager.LocalAvatarId, (int)shooterDamage))
							{
								effectManager.Emit(EffectManager.EffectType.Dust, position, hitQuaternion, 4);
								effectManager.Emit(EffectManager.EffectType.Concrete, position, hitQuaternion, 5);
							} else if (physicsMaterial != null)
							{
								effectManager.EmitFromPool(physicsMaterial.name, hit.point, hitQuaternion);
							}
							else
							{
								effectManager.Emit(EffectManager.EffectType.Dust, position, hitQuaternion, 4);
								effectManager.Emit(EffectManager.EffectType.Concrete, position, hitQuaternion, 5);
							}
						}
					}
				}
				else
				{
					// hit nothing
					hitPosition = srcPos + dir * 40f;
				}

				// A miss draws a 40-unit trace, and a hit uses the ray's hit distance.
				var shootingDistance = hit.collider != null ? hit.distance : Vector3.Distance(srcPos, hitPosition);
				if (mine.transform.gameObject.activeSelf)
				{
					effectManager.Emit("Weapons/Minigun/Trace", srcPos, hitPosition, 1, shootingDistance);
				}

				// Fire rate is in shots per minute, so 600 gives one shot every 0.1 s.
				mine.nextShotTime = Time.time + 60 / mine.attributes.GetCalculatedValue(AttributeType.WeaponFireRate);
			}
		}
		/// <summary>
		/// Filled by ExplodeMine; nothing in this class reads or clears it.
		/// </summary>
		internal List<PendingDamage> pendingDamage;
		internal struct PendingDamage
		{
			public int culpritPeer;
			public int victimPeer;
			public int weaponId;
			public int damage;
			public bool buffApplied;
		}

		/// <summary>
		/// Filled through AddPendingExplosion; nothing in this class clears it.
		/// </summary>
		internal List<PendingExplosion> pendingMineExplosion;
		internal struct PendingExplosion
		{
			public int mineId;
			public float explosionTime;
		}

		/// <summary>
		/// SetMine adds locally placed mines; nothing in this class removes them.
		/// </summary>
		internal List<Mine> pendingMines;
	}
}
