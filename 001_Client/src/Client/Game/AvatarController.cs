/*
 * Drives one player avatar on the client: it owns the instantiated Character prefab, its pooled
 * weapons, buffs, inventory, clips and attribute container, and advances a per-avatar state
 * machine each frame. The constructor builds the scene objects and Initialize then fills skills,
 * inventory and attributes, after which Update ticks local buff timers, zone visibility, weapon
 * readiness and velocity or damage modifiers before dispatching on CurrentState to walking,
 * shooting, consumables, vehicles, parachute, kneeling or the finishing sequence. Outside code
 * steers it through Buttons, WishDirection, buff setters and the state-changing methods, while
 * hits are resolved through AvatarManager, VehicleManager and the mine manager. Visibility is a
 * bitmask of InvisibleFlags that drives renderers, weapon visibility and pooled buff effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Collections;
using Client.Game.Attributes;
using Client.Game.AvatarStates;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.Network.Lobby.Skills;
using UnityEngine;
using UnityEngine.AI;
using Weapon = Client.MonoBehaviours.Weapon;

namespace Client.Game
{
	internal class AvatarController
	{
		/// <summary>
		/// None and Respawning share the value of Dead, so any check against State.Dead also
		/// matches them, and a freshly reset state of zero reads as Dead.
		/// </summary>
		internal enum State : byte
		{
			Dead,
			Foot,
			InVehicle,
			UsingConsumable,
			Dash,
			Stunned,
			Gush,
			Roll,
			Parachute,
			Knee,
			Finishing,
			None = Dead,
			Respawning = Dead
		}

		/// <summary>
		/// The weapon readiness cycle advanced by UpdateWeaponState and UpdateReadinessStatus:
		/// NotReady goes to Preparation on fire or melee input, Preparation to Ready, Ready back to
		/// Disarmament after the readiness delay, and Disarmament to NotReady. The two Switch
		/// values run the same timings around an equipment swap.
		/// </summary>
		internal enum WeaponState : byte
		{
			NotReady,
			Preparation,
			Disarmament,
			Ready,
			Reload,
			SwitchDisarment,
			SwitchPreparation
		}

		internal enum WeaponType : byte
		{
			Shoot,
			Consumable
		}

		internal enum BuffIndex
		{
			Invisibility = (int)BuffType.Invisibility
		}

		/// <summary>
		/// Bit values combined in the invisible field; the avatar counts as Visible only while no
		/// bit is set, and the local avatar ignores the Skill bit when deciding whether to show its
		/// own model and weapons.
		/// </summary>
		[Flags]
		internal enum InvisibleFlags
		{
			FogOfWar = 1,
			StealthZone = 2,
			Skill = 4
		}

		/// <summary>
		/// Holds a spawned ragdoll root plus the rigidbody that receives the death impulse; the
		/// constructor looks that rigidbody up by a fixed bone path, so the ragdoll prefab must
		/// contain that hierarchy.
		/// </summary>
		internal class RagdollObject
		{
			public Transform rootTransform;

			public Rigidbody impulseTargetRigidbody;

			public RagdollObject(Transform rootTransform)
			{
				this.rootTransform = rootTransform;
				impulseTargetRigidbody = rootTransform.Find("Bip01/Bip01 PelvisBone01/Bip01 Pelvis/Bip01 Spine1/Bip01 Spine2").GetComponent<Rigidbody>();
			}
		}

		/// <summary>
		/// Per-skill stacking state kept in LocalBuffs at the index of its LocalBuffType: count
		/// stacks up to maxCount, activeTimer counts down the time the stacks stay alive and
		/// cooldownTimer the wait before another stack can be added.
		/// </summary>
		public class LocalBuffInfo
		{
			public LocalBuffType buffType;

			public float activeTimer;

			public float cooldownTimer;

			public int count;

			public float amount;

			public int maxCount;

			public float cooldown;

			public float activeTime;

			public int itemId;
		}

		private enum HitResult
		{
			No,
			Avatar,
			Vehicle,
			Mine
		}

		public enum HitType
		{
			Weapon,
			Bow
		}

		/// <summary>
		/// Shared bookkeeping for the finishing sequence; the killer fills it in FinishingKiller
		/// and the victim in PrepareFinishingVictim, and CancelFinishing resets it to default.
		/// </summary>
		private struct FinishingStateInfo
		{
			public AvatarController opponent;

			public bool isKiller;

			public FinishingAnimWeapon weaponType;

			public Quaternion targetRotation;

			public Vector3 targetPosition;

			public bool animStarted;

			public float animFinishTime;

			public bool isTargetPosition;

			public bool inited;

			public float cameraAngle;

			public float stateTime;

			public bool universalAnim;

			public float animLength;

			/// <summary>
			/// Rescales the animation to a playback speed while keeping its start time fixed.
			/// Example: animLength 2 and animFinishTime 10 at speed 2 give animLength 1 and
			/// animFinishTime 9, so the start stays at 8.
			/// </summary>
			public void CorrectInfoBySpeed(float speed)
			{
				float oldAnimLength = animLength;
				animLength /= speed;
				animFinishTime -= oldAnimLength - animLength;
			}
		}

		/// <summary>
		/// Search radius passed to GetNearestVehicleInRange by TryEnterInNearestVehicle.
		/// </summary>
		internal const float MaxVehicleEnterDistance = 3.5f;

		public bool isLocalAvatar;

		/// <summary>
		/// Used only during finishing, to walk the killer to its start position; its rotation
		/// updates are turned off in the constructor because this class sets the transform rotation
		/// itself.
		/// </summary>
		private NavMeshAgent navMeshAgent;

		private FinishingStateInfo finishingStateInfo;

		private float avatarStoppedTime;

		public int characterMaterialVariant;

		internal readonly AvatarManager avatarManager;

		internal Weapon primaryWeapon;

		internal Weapon secondaryWeapon;

		internal GameObject consumableObject;

		private GameObject consumableEnemyDirectionLine;

		private bool isWeaponTransparent;

		private float lastWeaponOpacity;

		private State prevState;

		private Drone drone;

		private Animator parachuteAnim;

		private WeaponType weaponType;

		public Character character;

		private CharacterAnimatorFacade animator;

		/// <summary>
		/// Count of stealth zones the avatar is currently inside, of any kind; ProcessHit adds the
		/// stealth damage bonus while it is nonzero.
		/// </summary>
		private int stealthAvatarZoneInfluence;

		/// <summary>
		/// Count of the hiding stealth zones only; it gates the stealth transparency fade and the
		/// StealthZone invisibility of remote avatars.
		/// </summary>
		private int stealthAvatarZoneInvisibleInfluence;

		private WeaponState weaponState;

		private readonly CharacterController characterController;

		private readonly Renderer[] renderers;

		private bool isEnabledLocalTransformSimulation;

		internal RagdollObject ragdoll;

		private float nextShotTime;

		private int currentShot;

		internal float lastReceivedTime;

		private float seatModeProgress;

		private bool triggerState;

		/// <summary>
		/// Raycast mask shared by all avatars: every layer except Bounding, Item and Ignore
		/// Raycast. It is filled once by the first constructor together with the two layer indices
		/// below.
		/// </summary>
		public static int hitMask;

		private static int boundingLayer;

		private static int shieldLayer;

		private int lastWeaponId;

		private int lastSecondaryWeaponId;

		private float meleeHitTimer;

		private int weaponBeforeGush;

		public int passiveHash;

		private readonly AudioSource stealthZoneInvisibleEnterAudioSource;

		private readonly AudioSource stealthZoneInvisibleExitAudioSource;

		private readonly AudioSource stealthZoneNonInvisibleEnterAudioSource;

		private float moveNoiseRecheckTime;

		internal bool isLeftFootprint;

		internal Vector3 lastFootprintPos;

		private bool healthDependentAttributes;

		/// <summary>
		/// Bitmask of InvisibleFlags, written only through SetInvisibleFlag.
		/// </summary>
		private int invisible;

		internal float LastVisibleTime;

		private Vector3 wishDirection;

		internal int attackConumablesUsed;

		private float lastBleedTime;

		private float lastBurnTime;

		private bool gushLeftShot;

		internal float consumableUseStartTime;

		internal float consumableUseEndTime;

		internal int consumableInApply;

		internal float consumableApplyEndTime;

		private bool delayAfterUsage;

		internal byte consumableUsageIndex;

		private float dashEndTime;

		private float timeSinceWeaponStateStart;

		public RecoilController recoilController = new RecoilController();

		public int packetId = -1;

		/// <summary>
		/// Rounds left in the clip, keyed by the weapon's base item id rather than the item id
		/// itself.
		/// </summary>
		public readonly Dictionary<int, int> Clips = new Dictionary<int, int>();

		/// <summary>
		/// Item counts keyed by item id; for a weapon's base item the count also serves as the
		/// spare clip supply checked by ReloadWeapon and ApplyReload.
		/// </summary>
		public readonly Dictionary<int, int> Inventory = new Dictionary<int, int>();

		/// <summary>
		/// Modifiers keyed by the index of the item they modify, rebuilt from Inventory by
		/// RefreshItemModifiers.
		/// </summary>
		internal readonly Dictionary<int, ItemModifier> Modifiers = new Dictionary<int, ItemModifier>();

		public readonly Equipment Equipment = new Equipment();

		public readonly List<int> passiveSkills = new List<int>();

		public readonly List<LocalBuffInfo> LocalBuffs = new List<LocalBuffInfo>();

		private bool weaponVisible = true;

		/// <summary>
		/// Always holds 15 entries, one per BuffType, so buffs[(int)type] can be indexed directly;
		/// the constructor creates them.
		/// </summary>
		internal List<BuffInfo> buffs = new List<BuffInfo>(15);

		private State lastState = State.Foot;

		private State currentState = State.Foot;

		/// <summary>
		/// Ids of the hiding stealth zones the avatar is in; entries are removed by swapping in the
		/// last element, so order is not kept.
		/// </summary>
		internal readonly FastBag<int> stealthAvatarZoneInvisibleIds = new FastBag<int>(8, "Invisible avatar zone ids");

		internal readonly AttributesContainer attributes = new AttributesContainer();

		private readonly SmartModifier seatModeVelocityModifier = new SmartModifier();

		private readonly SmartModifier velocityModifier = new SmartModifier();

		private readonly SmartModifier damageModifier = new SmartModifier();

		private readonly SmartModifier protectionModifier = new SmartModifier();

		/// <summary>
		/// Parallel to buffs: the pooled effect object shown for each buff index, empty while no
		/// effect is taken from the pool.
		/// </summary>
		private EffectManager.Effect[] buffEffects = new EffectManager.Effect[15];

		internal readonly HashSet<int> markedAvatars = new HashSet<int>();

		private int skillHitData = -1;

		internal float calculatedInvisibleDelayTime = UnityEngine.Random.Range(Client.MonoBehaviours.Settings.Instance.fagOfWarSettings.minInvisibleDelayTime, Client.MonoBehaviours.Settings.Instance.fagOfWarSettings.maxInvisibleDelayTime);

		private int health = int.MaxValue;

		/// <summary>
		/// Per kind, how many audibility zones of that kind currently contain the avatar; the
		/// AudibilityZone flags keep a bit set while its count is positive.
		/// </summary>
		private Dictionary<Client.MonoBehaviours.AudibilityZone.Kind, int> audibilityZonesInfluence = new Dictionary<Client.MonoBehaviours.AudibilityZone.Kind, int>();

		/// <summary>
		/// Item id of the consumable being used, or -1 for none.
		/// </summary>
		internal int chosenConsumable = -1;

		internal int pendingConsumable = -1;

		internal readonly AttributesContainer consumableAttributes = new AttributesContainer();

		/// <summary>
		/// Fraction from 0 to 1 of the current weapon state's duration, written by
		/// UpdateWeaponState and read to scale movement deceleration.
		/// </summary>
		private float weaponStateProgress = 1f;

		public AvatarController LastKiller { get; set; }

		public AvatarController CanFinishEnemy { get; set; }

		public CharacterType CharacterType { get; private set; }

		/// <summary>
		/// Looks up the modifier for an item by its base item; negative ids mean no item and return
		/// false with a null modifier.
		/// </summary>
		public bool GetItemModifier(int itemId, out ItemModifier itemModifier)
		{
			if (itemId < 0)
			{
				itemModifier = null;
				return false;
			}
			int baseItem = Client.MonoBehaviours.Settings.Instance.itemSettings.Items[itemId].baseItem;
			return Modifiers.TryGetValue(baseItem, out itemModifier);
		}

		/// <summary>
		/// Unlike writing the weaponVisible field, which only affects the next weapon load or
		/// visibility refresh, this setter also pushes the value to the current weapon and both
		/// back bags at once.
		/// </summary>
		private bool WeaponVisible
		{
			set
			{
				weaponVisible = value;
				primaryWeapon.IsVisible = value;
				character.weaponBagOnBackLeft.gameObject.SetActive(value);
				character.weaponBagOnBackRight.gameObject.SetActive(value);
			}
		}

		internal int id { get; private set; }

		internal int peerId { get; private set; }

		internal State CurrentState
		{
			get
			{
				return currentState;
			}
			// Assigning the current value does nothing, so lastState only changes on a real
			// transition; entering Finishing from any other state restarts its state timer.
			private set
			{
				if (currentState == value)
				{
					return;
				}
				if (currentState != State.Finishing && value == State.Finishing)
				{
					finishingStateInfo.stateTime = 0f;
				}
				lastState = currentState;
				currentState = value;
			}
		}

		internal WeaponType CurWeaponType
		{
			get
			{
				return weaponType;
			}
			// Switching to Consumable while not already using one resets weapon readiness when the
			// chosen item asks for it; this reads chosenConsumable, so it must hold a valid item
			// id at that point.
			set
			{
				if (value == WeaponType.Consumable && CurrentState != State.UsingConsumable && ((ConsumableItemData)Client.MonoBehaviours.Settings.Instance.itemSettings.Items[chosenConsumable].data).resetWeaponState)
				{
					CurWeaponState = WeaponState.NotReady;
				}
				weaponType = value;
			}
		}

		/// <summary>
		/// Eye height on foot is 1.75 standing and 1.15 crouched, 1.4 in a vehicle, and in all
		/// other states the current height of the character's center transform.
		/// </summary>
		internal float EyeHeight
		{
			get
			{
				if (CurrentState == State.Foot)
				{
					if (FootState == FootState.Normal)
					{
						return 1.75f;
					}
					return 1.15f;
				}
				if (CurrentState == State.InVehicle)
				{
					return 1.4f;
				}
				return character.center.localPosition.y;
			}
		}

		/// <summary>
		/// Crouching follows the Seat button, but a kneeling avatar always reports Normal.
		/// </summary>
		internal FootState FootState
		{
			get
			{
				if ((Buttons & Buttons.Seat) == 0 || CurrentState == State.Knee)
				{
					return FootState.Normal;
				}
				return FootState.Crouch;
			}
		}

		/// <summary>
		/// Hidden means crouched inside at least one hiding stealth zone; the local avatar uses it
		/// to stack the Ambush buff.
		/// </summary>
		internal bool Hidden
		{
			get
			{
				return stealthAvatarZoneInvisibleIds.Count > 0 && FootState == FootState.Crouch;
			}
		}

		public WeaponState CurWeaponState
		{
			get
			{
				return weaponState;
			}
			// Only a real change is forwarded to the animator and restarts the time counted by
			// UpdateWeaponState.
			internal set
			{
				if (value != weaponState)
				{
					animator.WeaponState = value;
					weaponState = value;
					timeSinceWeaponStateStart = 0f;
				}
			}
		}

		public float WeaponStateProgress
		{
			get
			{
				return weaponStateProgress;
			}
		}

		public bool IsEnabledLocalTransformSimulation
		{
			get
			{
				return isEnabledLocalTransformSimulation;
			}
			set
			{
				if (isEnabledLocalTransformSimulation != value)
				{
					isEnabledLocalTransformSimulation = value;
				}
			}
		}

		public bool IsBot { get; set; }

		internal int VehicleId { get; private set; }

		internal int VehicleSeatId { get; private set; }

		internal float Protection
		{
			get
			{
				return attributes.GetCalculatedValue(AttributeType.Protection);
			}
		}

		internal float StealthModeInvisibleProgress { get; private set; }

		/// <summary>
		/// Compares the normalized wish direction with the look direction by the sum of absolute
		/// component differences; a total above 0.1 counts as not aimed. Example: a 3 degree yaw
		/// gap gives roughly 0.05 plus a tiny z term, so it passes.
		/// </summary>
		internal bool IsDirectedToTarget
		{
			get
			{
				Vector3 difference = WishDirection.normalized - LookDirection;
				difference.x = Mathf.Abs(difference.x);
				difference.y = Mathf.Abs(difference.y);
				difference.z = Mathf.Abs(difference.z);
				if (difference.x + difference.y + difference.z > 0.1f)
				{
					return false;
				}
				return true;
			}
		}

		public bool IsMeleeHit { get; private set; }

		public float DeathTime { get; private set; }

		/// <summary>
		/// Builds the scene objects for one avatar: the character prefab is loaded by CharacterType
		/// name and kept inactive until Initialize, the knife is loaded as the first weapon and the
		/// three stealth zone audio sources are parented to the character.
		/// </summary>
		internal AvatarController(AvatarManager avatarManager, CharacterType characterType)
		{
			// The masks are static, so only the first avatar constructed fills them.
			if (hitMask == 0)
			{
				hitMask = ~LayerMask.GetMask("Bounding", "Item", "Ignore Raycast");
				boundingLayer = LayerMask.NameToLayer("Bounding");
				shieldLayer = LayerMask.NameToLayer("Player");
			}
			prevState = CurrentState;
			// One BuffInfo per BuffType index 0 to 14, so later code can index buffs without null
			// checks for these slots.
			for (int i = 0; i < 15; i++)
			{
				buffs.Add(new BuffInfo
				{
					buffType = (BuffType)i
				});
			}
			// Five empty slots; Initialize fills only the ones for which a passive skill supplies
			// a local buff, so readers must check for null.
			for (int j = 0; j < 5; j++)
			{
				LocalBuffs.Add(null);
			}
			CharacterType = characterType;
			Character original = Resources.Load<Character>("Prefabs/Characters/" + characterType);
			character = UnityEngine.Object.Instantiate(original, Vector3.zero, Quaternion.identity);
			character.gameObject.SetActive(false);
			character.avatar = this;
			navMeshAgent = character.GetComponent<NavMeshAgent>();
			navMeshAgent.updateRotation = false;
			this.avatarManager = avatarManager;
			characterController = character.GetComponent<CharacterController>();
			animator = character.GetComponent<CharacterAnimatorFacade>();
			renderers = character.GetComponentsInChildren<Renderer>();
			TurnSpeed = Client.MonoBehaviours.Settings.Instance.playerSettings.turnSpeed;
			character.EffectManager = avatarManager.gameManager.EffectManager;
			lastWeaponId = avatarManager.gameManager.ItemManager.knifeItemId;
			LoadWeapon(avatarManager.gameManager.ItemManager.knifeItemId);
			stealthZoneInvisibleEnterAudioSource = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Audio/Game/Environment/StealthZone/Invisible/Enter"), character.transform).GetComponent<AudioSource>();
			stealthZoneInvisibleEnterAudioSource.transform.localPosition = Vector3.zero;
			stealthZoneInvisibleExitAudioSource = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Audio/Game/Environment/StealthZone/Invisible/Exit"), character.transform).GetComponent<AudioSource>();
			stealthZoneInvisibleExitAudioSource.transform.localPosition = Vector3.zero;
			stealthZoneNonInvisibleEnterAudioSource = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Audio/Game/Environment/StealthZone/NonInvisible/Enter"), character.transform).GetComponent<AudioSource>();
			stealthZoneNonInvisibleEnterAudioSource.transform.localPosition = Vector3.zero;
			lastFootprintPos = character.transform.position;
		}

		/// <summary>
		/// Activates and names the character, then registers up to three skills from the skill set:
		/// passives go to passiveSkills and may create a LocalBuffInfo, drone skills are equipped,
		/// and every valid skill item is added to Inventory with a count of 1.
		/// </summary>
		internal void Initialize(int avatarId, int peerId, SkillSet skillSet, int characterMaterialVar)
		{
			LookDirection = character.transform.forward;
			WishDirection = character.transform.forward;
			character.gameObject.SetActive(true);
			characterMaterialVariant = characterMaterialVar;
			ApplyCharacterMaterialVariant(character.GetComponentInChildren<SkinnedMeshRenderer>(), CharacterType, characterMaterialVariant);
			character.name = "Player ID: " + avatarId;
			id = avatarId;
			this.peerId = peerId;
			if (skillSet != null)
			{
				for (int i = 0; i < 3; i++)
				{
					Skill skill = skillSet.skills[i];
					if (skill == null || skill.itemId < 0)
					{
						continue;
					}
					ItemData data = Client.MonoBehaviours.Settings.Instance.itemSettings.Items[skill.itemId].data;
					if (skill.type == SkillType.Passive)
					{
						if (data is PassiveSkill)
						{
							// Only these two health conditions make the Health setter recalculate
							// attributes when health crosses a tenth of MaxHealth.
							healthDependentAttributes = healthDependentAttributes || ((PassiveSkill)data).condition == PassiveSkill.Condition.HealthDecreasedBy10Percent;
							healthDependentAttributes = healthDependentAttributes || ((PassiveSkill)data).condition == PassiveSkill.Condition.HealthDecreasedBy70Percent;
						}
						passiveSkills.Add(skill.itemId);
						PassiveSkill passiveSkill = data as PassiveSkill;
						if (passiveSkill != null)
						{
							int localBuffIndex = (int)passiveSkill.localBuffType;
							// Index 0 of LocalBuffType is treated as no local buff and never gets
							// a slot.
							if (localBuffIndex > 0)
							{
								// maxCount is how many stacks of buffAmount fit under
								// buffMaxAmount; for example 30 over 10 gives 3 stacks, and
								// activeTime is the buff period times its tick count.
								LocalBuffs[localBuffIndex] = new LocalBuffInfo
								{
									buffType = passiveSkill.localBuffType,
									activeTimer = 0f,
									cooldownTimer = 0f,
									count = 0,
									cooldown = passiveSkill.Cooldown,
									activeTime = passiveSkill.buffPeriod * passiveSkill.buffTicks,
									amount = data.buffAmount,
									maxCount = Mathf.FloorToInt(data.buffMaxAmount / data.buffAmount),
									itemId = skill.itemId
								};
							}
						}
					}
					else if (data.slot == SlotType.Drone)
					{
						Equipment.EquipItem(skill.itemId, EquipmentSlotType.None);
					}
					Inventory[skill.itemId] = 1;
				}
			}
			// Character classes can add a starting item to the inventory on top of the skills;
			// BigGuy adds none.
			switch (CharacterType)
			{
			case CharacterType.BigGuy:
				break;
			case CharacterType.SpecialForce:
				Inventory[avatarManager.gameManager.ItemManager.GrenadeItemId] = 1;
				break;
			case CharacterType.Scout:
				Inventory[avatarManager.gameManager.ItemManager.MedkitItemId] = 1;
				break;
			}
			// Modifiers must be rebuilt from the final inventory before attributes are calculated,
			// because both depend on what Inventory now holds.
			RefreshItemModifiers();
			CalculateAttributes();
		}

		internal bool Visible
		{
			get
			{
				return invisible == 0;
			}
		}

		internal bool Audible { get; private set; }

		internal bool VisibleOnMap { get; set; }

		internal Vector3 NetworkVelocity { get; set; }

		internal Vector3 Velocity { get; set; }

		internal Vector3 WishDirection
		{
			get
			{
				return wishDirection;
			}
			// A zero vector is replaced by the character's forward direction, so WishDirection
			// never becomes zero.
			set
			{
				wishDirection = ((value != Vector3.zero) ? value : character.transform.forward);
			}
		}

		internal Vector3 TargetPosition { get; set; }

		internal bool TargetLocked { get; set; }

		internal float TurnSpeed { get; set; }

		internal Buttons Buttons { get; set; }

		internal Vector3 LookDirection { get; private set; }

		internal int Health
		{
			get
			{
				return health;
			}
			// A gain in health shows a healing label for the local or visible avatar and plays a
			// sound above 15 points, except while kneeling, finishing or under the knee
			// regeneration buff.
			set
			{
				if (health < value && CurrentState != State.Knee && CurrentState != State.Finishing && !HasKneeStateBuff)
				{
					int healthGain = value - health;
					if (isLocalAvatar || Visible)
					{
						avatarManager.gameManager.EffectManager.CreateHealingLabel(character.head.position, healthGain);
					}
					if (healthGain > 15)
					{
						avatarManager.gameManager.GameAudioManager.PlayHealSound(character.head.position, CharacterType);
					}
				}
				// Attributes are recalculated only when health crosses a tenth of MaxHealth, and
				// health is written first because CalculateAttributes reads it. Example: MaxHealth
				// 200, health going from 150 to 139 moves from tenth 7 to tenth 6 and triggers a
				// recalculation.
				if (healthDependentAttributes)
				{
					int oldHealthTenths = 10 * health / MaxHealth;
					int newHealthTenths = 10 * value / MaxHealth;
					if (oldHealthTenths != newHealthTenths)
					{
						health = value;
						CalculateAttributes();
					}
				}
				health = value;
			}
		}

		internal float HealthRelative
		{
			get
			{
				// With the knee regeneration buff active the ratio is lowered by the absolute knee
				// death health over MaxHealth, so a kneeling avatar shows less than its raw
				// health.
				return (float)((!HasKneeStateBuff) ? health : (health - Math.Abs(Client.MonoBehaviours.Settings.Instance.kneeStateSettings.deathHealth))) / MaxHealth;
			}
		}

		internal int MaxHealth => (int)attributes.GetCalculatedValue(AttributeType.MaxHealth);

		internal int MaxArmor => (int)attributes.GetCalculatedValue(AttributeType.MaxArmor);

		internal int Armor { get; set; }

		internal float ArmorRelative => (float)Armor / MaxArmor;

		/// <summary>
		/// Materials are set back to opaque before the character is destroyed, and the ragdoll
		/// root, a separate object, is destroyed with it.
		/// </summary>
		internal void Destroy()
		{
			MakeCharacterOpaque();
			isWeaponTransparent = false;
			UnityEngine.Object.Destroy(character.gameObject);
			if (ragdoll != null)
			{
				UnityEngine.Object.Destroy(ragdoll.rootTransform.gameObject);
			}
		}

		/// <summary>
		/// A variant of zero or less keeps the prefab material, and a variant with no matching
		/// material resource also leaves it unchanged.
		/// </summary>
		private static void ApplyCharacterMaterialVariant(SkinnedMeshRenderer skinnedMeshRenderer, CharacterType characterType, int variant)
		{
			if (variant > 0)
			{
				Material material = Resources.Load<Material>("Materials/Character/" + characterType + "/" + variant);
				if (material != null)
				{
					skinnedMeshRenderer.material = material;
				}
			}
		}

		/// <summary>
		/// Puts the avatar into Dead, leaving any vehicle first, and replaces the model with a
		/// ragdoll pushed by the impulse. Calls for an inactive or already dead avatar are ignored.
		/// </summary>
		public void OnDeath(Vector3 impulse)
		{
			// Read before the early return; it is true when this avatar was a finishing victim
			// whose death animation has already run, in which case the sound and the ragdoll are
			// skipped so the finishing pose stays.
			bool finishingDeathPlayed = finishingStateInfo.inited && !finishingStateInfo.isKiller && Time.time >= finishingStateInfo.animFinishTime;
			if (!character.gameObject.activeSelf || CurrentState == State.Dead)
			{
				return;
			}
			health = 0;
			if (CurrentState == State.InVehicle)
			{
				LeaveFromVehicle();
			}
			CurrentState = State.Dead;
			characterController.enabled = false;
			if (!finishingDeathPlayed)
			{
				if (isLocalAvatar)
				{
					avatarManager.gameManager.GameAudioManager.PlayLocalPlayerDeathSound(CharacterType);
				}
				else
				{
					avatarManager.gameManager.GameAudioManager.PlayEnemyDeathSound(character.transform.position, CharacterType);
				}
			}
			// Unscaled time, so the recorded moment of death is not affected by time scale
			// changes.
			DeathTime = Time.unscaledTime;
			if (drone != null)
			{
				UnityEngine.Object.Destroy(drone.gameObject);
				drone = null;
			}
			if (!finishingDeathPlayed)
			{
				if (!TryCreateCorpse(impulse))
				{
					animator.SetDeathState();
					return;
				}
				// Once the ragdoll replaces the model, transparency, the animator and zone
				// counters are reset so a later respawn starts clean.
				MakeCharacterOpaque();
				isWeaponTransparent = false;
				animator.Enabled = false;
				ResetZonesInfluence();
			}
		}

		/// <summary>
		/// Victim side of the finishing sequence, called by the killer once it is in place; the
		/// victim's timing is rescaled by the same speed as the killer's animation.
		/// </summary>
		public void PlayFinishingDeath(CharacterType killerType, FinishingAnimWeapon killerWeapon, float speed)
		{
			finishingStateInfo.CorrectInfoBySpeed(speed);
			finishingStateInfo.animFinishTime = Time.time + finishingStateInfo.animLength;
			animator.PlayFinishAnim(false, killerType, killerWeapon, speed, finishingStateInfo.universalAnim);
			finishingStateInfo.inited = true;
			finishingStateInfo.animStarted = true;
		}

		/// <summary>
		/// Zone counters and hiding zone ids are cleared because the avatar may respawn away from
		/// the zones it was in when it died.
		/// </summary>
		public void OnSpawn()
		{
			CurrentState = State.Foot;
			ResetZonesInfluence();
			stealthAvatarZoneInvisibleIds.Clear(false);
			character.transform.gameObject.SetActive(value: true);
		}

		/// <summary>
		/// Entering the knee state ends any consumable use first, hides weapons for later loads,
		/// forces the shooting weapon type and blocks movement for setKneeStateTime seconds through
		/// avatarStoppedTime.
		/// </summary>
		public void SetKneeState()
		{
			if (CurrentState != State.Knee)
			{
				if (CurrentState == State.UsingConsumable)
				{
					StopUsingConsumable();
				}
				CurrentState = State.Knee;
				ConfigureAnimator();
				weaponVisible = false;
				CurWeaponType = WeaponType.Shoot;
				avatarStoppedTime = Time.time + Client.MonoBehaviours.Settings.Instance.kneeStateSettings.setKneeStateTime;
			}
		}

		/// <summary>
		/// Rising blocks movement for riseFromKneeTime seconds and turns off the knee regeneration
		/// buff locally.
		/// </summary>
		public void RiseFromKnees()
		{
			if (CurrentState == State.Knee)
			{
				CurrentState = State.Foot;
				ConfigureAnimator();
				weaponVisible = true;
				avatarStoppedTime = Time.time + Client.MonoBehaviours.Settings.Instance.kneeStateSettings.riseFromKneeTime;
				buffs[(int)BuffType.KneeStateRegen].isActive = false;
			}
		}

		/// <summary>
		/// The ragdoll copies the character's current local pose bone by bone before it is shown,
		/// is lifted 0.1 units, and gets the impulse only when its magnitude exceeds 1; this
		/// implementation always reports success.
		/// </summary>
		public bool TryCreateCorpse(Vector3 impulse)
		{
			ragdoll = InstantiateNewRagdoll();
			CopyObjTransformParams(character.transform, ragdoll.rootTransform);
			character.gameObject.SetActive(value: false);
			ragdoll.rootTransform.position += new Vector3(0f, 0.1f, 0f);
			ragdoll.rootTransform.gameObject.SetActive(value: true);
			if (impulse.magnitude > 1f)
			{
				ragdoll.impulseTargetRigidbody.AddForce(impulse, ForceMode.Impulse);
			}
			return true;
		}

		/// <summary>
		/// Unpacks up to four passive item ids stored as 10-bit fields, each holding id plus one so
		/// that zero means empty. Example: 13318 is 6 plus 13 shifted left by 10, giving items 5
		/// and 12.
		/// </summary>
		internal void InitPassives(int passiveHash)
		{
			passiveSkills.Clear();
			Modifiers.Clear();
			for (int i = 0; i < 4; i++)
			{
				int itemId = (passiveHash >> i * 10 & 0x3FF) - 1;
				if (itemId >= 0)
				{
					passiveSkills.Add(itemId);
					Inventory[itemId] = 1;
				}
			}
			RefreshItemModifiers();
			this.passiveHash = passiveHash;
		}

		/// <summary>
		/// Sets or clears one flag, then refreshes weapon and back bag visibility every call;
		/// renderers and buff effects are switched only when the mask actually changed.
		/// </summary>
		internal void SetInvisibleFlag(InvisibleFlags flag, bool enabled)
		{
			int oldInvisible = invisible;
			if (enabled)
			{
				invisible |= (int)flag;
			}
			else
			{
				invisible &= ~(int)flag;
			}
			// The local avatar ignores the Skill bit, so a player under its own invisibility skill
			// still sees its model and weapons.
			bool isVisible = ((!isLocalAvatar) ? (invisible == 0) : ((invisible & ~(int)InvisibleFlags.Skill) == 0));
			primaryWeapon.IsVisible = weaponVisible && isVisible;
			if (secondaryWeapon != null)
			{
				secondaryWeapon.IsVisible = weaponVisible && isVisible;
			}
			character.weaponBagOnBackLeft.gameObject.SetActive(primaryWeapon.IsVisible);
			character.weaponBagOnBackRight.gameObject.SetActive(primaryWeapon.IsVisible);
			if (oldInvisible != invisible)
			{
				foreach (Renderer renderer in renderers)
				{
					renderer.enabled = isVisible;
				}
				if (isVisible)
				{
					EnableBuffEffects();
				}
				else
				{
					DisableBuffEffects(!isLocalAvatar);
				}
			}
		}

		/// <summary>
		/// For each inventory item whose data is an ItemModifier, finds the item whose data name
		/// equals the modifier's skill and stores the modifier under that item's index, recording
		/// the source item on the modifier. Each target can be used by only one modifier, because
		/// Add throws on a repeated key.
		/// </summary>
		private void RefreshItemModifiers()
		{
			Modifiers.Clear();
			foreach (KeyValuePair<int, int> item in Inventory)
			{
				ItemModifier itemModifier = Client.MonoBehaviours.Settings.Instance.itemSettings.Items[item.Key].data as ItemModifier;
				if (itemModifier == null)
				{
					continue;
				}
				for (int i = 0; i < Client.MonoBehaviours.Settings.Instance.itemSettings.Items.Length; i++)
				{
					if (Client.MonoBehaviours.Settings.Instance.itemSettings.Items[i].data.name == itemModifier.skill)
					{
						itemModifier.item = item.Key;
						Modifiers.Add(i, itemModifier);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Restarts particles only for buffs whose inactiveTime is zero, that is for buffs that are
		/// still active; nothing plays for a dead avatar.
		/// </summary>
		private void EnableBuffEffects()
		{
			if (CurrentState == State.Dead)
			{
				return;
			}
			for (int i = 0; i < buffEffects.Length; i++)
			{
				if (buffEffects[i].particleSystems != null && buffs[i].inactiveTime == 0f)
				{
					for (int j = 0; j < buffEffects[i].particleSystems.Length; j++)
					{
						buffEffects[i].particleSystems[j].Play();
					}
				}
			}
		}

		/// <summary>
		/// Remote avatars clear their particles at once, while the local avatar only stops
		/// emitting, letting existing particles fade.
		/// </summary>
		private void DisableBuffEffects(bool clear)
		{
			ParticleSystemStopBehavior stopBehavior = (clear ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting);
			for (int i = 0; i < buffEffects.Length; i++)
			{
				if (buffEffects[i].particleSystems != null)
				{
					for (int j = 0; j < buffEffects[i].particleSystems.Length; j++)
					{
						buffEffects[i].particleSystems[j].Stop(withChildren: false, stopBehavior);
					}
				}
			}
		}

		/// <summary>
		/// Returns zero while movement is blocked by avatarStoppedTime or a stun, otherwise
		/// PlayerVelocity reduced for overweight and for weapon readiness or knee state.
		/// </summary>
		internal float GetModifiedVelocityAttribute()
		{
			if (avatarStoppedTime > Time.time || buffs[(int)BuffType.Stun].isActive)
			{
				return 0f;
			}
			float strength = attributes.GetCalculatedValue(AttributeType.Strength);
			float weight = attributes.GetCalculatedValue(AttributeType.Weight);
			float velocity = attributes.GetCalculatedValue(AttributeType.PlayerVelocity);
			// Excess weight costs one percent of velocity per point, capped at the whole velocity.
			// Example: strength 50, weight 80, velocity 5 give minus 1.5 and a speed of 3.5;
			// strength at or above weight gives no penalty.
			float overweightSlowdown = Mathf.Clamp((strength - weight) * 0.01f * velocity, -velocity, 0f);
			velocity += overweightSlowdown;
			if (CurrentState == State.Knee)
			{
				velocity *= Client.MonoBehaviours.Settings.Instance.kneeStateSettings.kneeStateMovementSpeed;
			}
			else if (CurrentState != State.Finishing)
			{
				float readinessDeceleration = 0f;
				// Deceleration in readiness ramps in with preparation progress, applies fully
				// while ready or reloading and ramps out during disarmament. Example: velocity 5,
				// DecelerationInReadiness 0.2, preparation half done gives 0.5 and a speed of 4.5.
				switch (weaponState)
				{
				case WeaponState.Preparation:
				case WeaponState.SwitchPreparation:
					readinessDeceleration = velocity * attributes.GetCalculatedValue(AttributeType.DecelerationInReadiness) * weaponStateProgress;
					readinessDeceleration = Mathf.Clamp(readinessDeceleration, 0f, velocity);
					break;
				case WeaponState.Ready:
				case WeaponState.Reload:
					readinessDeceleration = velocity * attributes.GetCalculatedValue(AttributeType.DecelerationInReadiness);
					break;
				case WeaponState.Disarmament:
				case WeaponState.SwitchDisarment:
					readinessDeceleration = velocity * attributes.GetCalculatedValue(AttributeType.DecelerationInReadiness) * (1f - weaponStateProgress);
					readinessDeceleration = Mathf.Clamp(readinessDeceleration, 0f, velocity);
					break;
				}
				velocity -= readinessDeceleration;
			}
			return velocity;
		}

		/// <summary>
		/// Smooths in two stages per frame, NetworkVelocity toward the target and Velocity toward
		/// NetworkVelocity, each with factor deltaTime times 10; using a consumable or being
		/// stunned makes the target zero so the avatar slows to a stop.
		/// </summary>
		internal void CalculateVelocityByInput(Vector3 input)
		{
			Vector3 target = default(Vector3);
			if (CurrentState != State.UsingConsumable && CurrentState != State.Stunned)
			{
				float modifiedVelocityAttribute = GetModifiedVelocityAttribute();
				target = input * modifiedVelocityAttribute;
				animator.MaxVelocity = modifiedVelocityAttribute;
			}
			NetworkVelocity = Vector3.Lerp(NetworkVelocity, target, Time.deltaTime * 10f);
			Velocity = Vector3.Lerp(Velocity, NetworkVelocity, Time.deltaTime * 10f);
		}

		/// <summary>
		/// Every zone raises the general counter; hiding zones also raise their own counter and
		/// record the zone id, each with its own enter sound that is not restarted if already
		/// playing.
		/// </summary>
		internal void AddStealthAvatarZoneInfluence(int zoneId, bool hide)
		{
			stealthAvatarZoneInfluence++;
			if (hide)
			{
				if (!stealthZoneInvisibleEnterAudioSource.isPlaying)
				{
					stealthZoneInvisibleEnterAudioSource.Play();
				}
				stealthAvatarZoneInvisibleInfluence++;
				stealthAvatarZoneInvisibleIds.Add(zoneId);
			}
			else if (!stealthZoneNonInvisibleEnterAudioSource.isPlaying)
			{
				stealthZoneNonInvisibleEnterAudioSource.Play();
			}
		}

		/// <summary>
		/// Must mirror an earlier Add with the same arguments; only the first matching id is
		/// removed, so an id added twice needs two removals.
		/// </summary>
		internal void RemoveStealthAvatarZoneInfluence(int zoneId, bool hide)
		{
			stealthAvatarZoneInfluence--;
			if (!hide)
			{
				return;
			}
			if (!stealthZoneInvisibleExitAudioSource.isPlaying)
			{
				stealthZoneInvisibleExitAudioSource.Play();
			}
			stealthAvatarZoneInvisibleInfluence--;
			for (int i = 0; i < stealthAvatarZoneInvisibleIds.Count; i++)
			{
				if (stealthAvatarZoneInvisibleIds[i] == zoneId)
				{
					stealthAvatarZoneInvisibleIds.TryReplaceByLastElement(i);
					break;
				}
			}
		}

		internal bool InInvisibleZone(int zoneId)
		{
			for (int i = 0; i < stealthAvatarZoneInvisibleIds.Count; i++)
			{
				if (stealthAvatarZoneInvisibleIds[i] == zoneId)
				{
					return true;
				}
			}
			return false;
		}

		public AudibilityZone.Kind AudibilityZone { get; private set; }

		/// <summary>
		/// The bit for a kind stays set while at least one zone of that kind contains the avatar.
		/// </summary>
		internal void AddAudibilityZoneInfluence(AudibilityZone.Kind kind)
		{
			AudibilityZone |= kind;
			if (audibilityZonesInfluence.ContainsKey(kind))
			{
				audibilityZonesInfluence[kind]++;
			}
			else
			{
				audibilityZonesInfluence.Add(kind, 1);
			}
		}

		/// <summary>
		/// The kind must have been added before, since the dictionary indexer throws
		/// KeyNotFoundException otherwise; the bit is toggled off when the count reaches zero.
		/// </summary>
		internal void RemoveAudibilityZoneInfluence(AudibilityZone.Kind kind)
		{
			audibilityZonesInfluence[kind]--;
			if (audibilityZonesInfluence[kind] <= 0)
			{
				AudibilityZone ^= kind;
			}
		}

		/// <summary>
		/// Used on death, spawn and vehicle entry, when the avatar may leave zones without their
		/// exit being reported.
		/// </summary>
		private void ResetZonesInfluence()
		{
			stealthAvatarZoneInfluence = 0;
			stealthAvatarZoneInvisibleInfluence = 0;
			audibilityZonesInfluence.Clear();
			AudibilityZone = Client.MonoBehaviours.AudibilityZone.Kind.None;
		}

		private RagdollObject InstantiateNewRagdoll()
		{
			Transform ragdollRoot = UnityEngine.Object.Instantiate(Resources.Load<Transform>("Prefabs/Characters/Ragdoll/" + CharacterType));
			ApplyCharacterMaterialVariant(ragdollRoot.GetComponentInChildren<SkinnedMeshRenderer>(), CharacterType, characterMaterialVariant);
			ragdollRoot.name = "CharacterRagdoll";
			return new RagdollObject(ragdollRoot);
		}

		/// <summary>
		/// Recurses through children, matching each source child by name among the target's direct
		/// children, and skips children the target lacks.
		/// </summary>
		private void CopyObjTransformParams(Transform copyFrom, Transform copyTo)
		{
			copyTo.localPosition = copyFrom.localPosition;
			copyTo.localRotation = copyFrom.localRotation;
			for (int i = 0; i < copyFrom.transform.childCount; i++)
			{
				Transform targetChild = copyTo.Find(copyFrom.GetChild(i).name);
				if (!(targetChild == null))
				{
					CopyObjTransformParams(copyFrom.GetChild(i), targetChild);
				}
			}
		}

		/// <summary>
		/// Adds one stack only when the cooldown has run out, capped at maxCount, and restarts both
		/// the cooldown and the active timer; while below the cap the HUD cooldown for the skill
		/// item is cleared. Buff types with no slot are ignored.
		/// </summary>
		internal void AddLocalBuff(LocalBuffType localBuffType)
		{
			int localBuffIndex = (int)localBuffType;
			if (LocalBuffs[localBuffIndex] != null)
			{
				LocalBuffInfo localBuffInfo = LocalBuffs[localBuffIndex];
				if (localBuffInfo.cooldownTimer <= 0f)
				{
					localBuffInfo.count = Mathf.Min(localBuffInfo.count + 1, localBuffInfo.maxCount);
					localBuffInfo.cooldownTimer = localBuffInfo.cooldown;
					localBuffInfo.activeTimer = localBuffInfo.activeTime;
					if (localBuffInfo.count < localBuffInfo.maxCount)
					{
						avatarManager.gameManager.HUD.consumables.SetCooldown(localBuffInfo.itemId, 0f);
					}
				}
			}
		}

		/// <summary>
		/// Per-frame step. Shared updates run first: parachute cleanup, local buff timers, Ambush
		/// stacking, noise, stealth fade, weapon readiness, movement and damage modifiers, stun and
		/// shield handling, and buff effects. The state-specific work follows in the switch on
		/// CurrentState.
		/// </summary>
		internal void Update()
		{
			// A leftover parachute is detached once the avatar has landed in another state and
			// destroyed two seconds later.
			if ((parachuteAnim != null) && (CurrentState != State.Parachute) && (characterController.isGrounded && parachuteAnim.transform.parent != null))
			{
				parachuteAnim.transform.SetParent(null, true);
				UnityEngine.Object.Destroy(parachuteAnim.gameObject, 2f);
				parachuteAnim = null;
			}
			meleeHitTimer += Time.deltaTime;
			for (int i = 0; i < LocalBuffs.Count; i++)
			{
				if (LocalBuffs[i] != null)
				{
					bool isActive = LocalBuffs[i].count > 0;
					// An active timer of 500 or more is left untouched and never runs out; a timer
					// that drops below zero removes all stacks.
					if (LocalBuffs[i].activeTimer < 500f)
					{
						LocalBuffs[i].activeTimer -= Time.deltaTime;
					}
					LocalBuffs[i].cooldownTimer -= Time.deltaTime;
					if (isActive && LocalBuffs[i].activeTimer < 0f)
					{
						LocalBuffs[i].count = 0;
					}
				}
			}
			if (isLocalAvatar && Input.GetKeyDown(KeyCode.V) && CurrentState != State.InVehicle)
			{
				Client.Game.Vehicle.Vehicle vehicle = avatarManager.gameManager.VehicleManager.vehicles.Values.FirstOrDefault((Client.Game.Vehicle.Vehicle v) => v.GetSeat(1).avatarId == 0);
				if (vehicle != null)
				{
					if (Vector3.Distance(vehicle.gameObject.transform.position, character.transform.position) <= 10f)
					{
						avatarManager.gameManager.VehicleManager.DestroyVehicle(vehicle.Id);
					}
					else
					{
						EnterInVehicle(vehicle, 0);
					}
				}
			}
			if (isLocalAvatar)
			{
				// Outside hiding, the Ambush cooldown is held full so no stack can be added, and
				// kneeling drops existing stacks; while hidden, a stack is attempted every frame
				// and the active timer is kept full.
				if (!Hidden)
				{
					LocalBuffInfo ambushBuff = LocalBuffs[(int)LocalBuffType.Ambush];
					if (ambushBuff != null)
					{
						ambushBuff.cooldownTimer = ambushBuff.cooldown;
						if (CurrentState == State.Knee)
						{
							ambushBuff.count = 0;
						}
					}
				}
				else
				{
					AddLocalBuff(LocalBuffType.Ambush);
					LocalBuffInfo ambushBuff = LocalBuffs[(int)LocalBuffType.Ambush];
					if (ambushBuff != null)
					{
						ambushBuff.activeTimer = ambushBuff.activeTime;
					}
				}
			}
			if (drone != null)
			{
				drone.IsDroneActive = buffs[(int)BuffType.Drone].isActive;
			}
			// True only on the first frame after a state change, which the UsingConsumable case
			// uses to spawn its visuals once.
			bool stateChanged = prevState != CurrentState;
			prevState = CurrentState;
			// Audible when moving inside an audibility zone or firing, unless the invisibility
			// buff is active.
			Audible = (Velocity != Vector3.zero && AudibilityZone != Client.MonoBehaviours.AudibilityZone.Kind.None || (Buttons & Buttons.Fire) != 0) && !buffs[(int)BuffType.Invisibility].isActive;
			if (!isLocalAvatar)
			{
				// Remote avatars that are not visible roll for a footstep noise each recheck
				// interval while moving, with chance and interval depending on running or
				// crouching; stopping resets the interval.
				if (Velocity == Vector3.zero)
				{
					moveNoiseRecheckTime = 0f;
				}
				else
				{
					moveNoiseRecheckTime += Time.deltaTime;
					if (moveNoiseRecheckTime >= ((FootState == FootState.Normal) ? Client.MonoBehaviours.Settings.Instance.audibilitySettings.runNoiseRecheckTime : Client.MonoBehaviours.Settings.Instance.audibilitySettings.crouchNoiseRecheckTime))
					{
						moveNoiseRecheckTime = 0f;
						if (!Visible && UnityEngine.Random.Range(0f, 100f) <= ((FootState == FootState.Normal) ? Client.MonoBehaviours.Settings.Instance.audibilitySettings.runNoiseChance : Client.MonoBehaviours.Settings.Instance.audibilitySettings.crouchNoiseChance))
						{
							avatarManager.gameManager.AudibilityManager.AddNoise((FootState == FootState.Normal) ? AudibilityManager.NoiseType.Run : AudibilityManager.NoiseType.Crouch, character.transform.position);
						}
					}
				}
			}
			UpdateStealthModeInvisible();
			UpdateReadinessStatus();
			UpdatePlayerVelocity();
			// The velocity modifier is rebuilt from zero each frame. Slow, Speed, Withdraw and
			// Coward amounts are percentages of PlayerVelocity, DefenceMode a plain fraction.
			// Example: PlayerVelocity 5 with Slow 20 subtracts 1.
			velocityModifier.value = 0f;
			if (buffs[(int)BuffType.Slow].isActive)
			{
				velocityModifier.value -= attributes.GetCalculatedValue(AttributeType.PlayerVelocity) * (buffs[(int)BuffType.Slow].amount * 0.01f);
			}
			if (buffs[(int)BuffType.Speed].isActive)
			{
				velocityModifier.value += attributes.GetCalculatedValue(AttributeType.PlayerVelocity) * (buffs[(int)BuffType.Speed].amount * 0.01f);
			}
			if (buffs[(int)BuffType.DefenceMode].isActive)
			{
				velocityModifier.value -= attributes.GetCalculatedValue(AttributeType.PlayerVelocity) * buffs[(int)BuffType.DefenceMode].amount;
			}
			if (LocalBuffs[(int)LocalBuffType.Withdraw] != null && LocalBuffs[(int)LocalBuffType.Withdraw].count > 0)
			{
				velocityModifier.value += attributes.GetCalculatedValue(AttributeType.PlayerVelocity) * LocalBuffs[(int)LocalBuffType.Withdraw].amount * 0.01f;
			}
			if (LocalBuffs[(int)LocalBuffType.Coward] != null && LocalBuffs[(int)LocalBuffType.Coward].count > 0)
			{
				velocityModifier.value += attributes.GetCalculatedValue(AttributeType.PlayerVelocity) * LocalBuffs[(int)LocalBuffType.Coward].amount * 0.01f;
			}
			// Berserk and Bloodthirst add their amounts as fractions, Ambush and Evolve add one
			// percent per stack unit. Example: base damage 30, Berserk 0.2, Ambush amount 5 with 2
			// stacks gives 0.3 and a bonus of 9.
			float damageBonus = 0f;
			float protectionBonus = 0f;
			if (buffs[(int)BuffType.Berserk].isActive)
			{
				damageBonus += buffs[(int)BuffType.Berserk].amount;
			}
			if (buffs[(int)BuffType.Bloodthirst].isActive)
			{
				damageBonus += buffs[(int)BuffType.Bloodthirst].amount;
			}
			if (LocalBuffs[(int)LocalBuffType.Ambush] != null)
			{
				LocalBuffInfo ambushBuff = LocalBuffs[(int)LocalBuffType.Ambush];
				if (LocalBuffs[(int)LocalBuffType.Ambush].count > 0)
				{
					damageBonus += ambushBuff.amount * ambushBuff.count * 0.01f;
				}
			}
			if (LocalBuffs[(int)LocalBuffType.Evolve] != null)
			{
				LocalBuffInfo evolveBuff = LocalBuffs[(int)LocalBuffType.Evolve];
				if (LocalBuffs[(int)LocalBuffType.Evolve].count > 0)
				{
					damageBonus += evolveBuff.amount * evolveBuff.count * 0.01f;
					protectionBonus += evolveBuff.amount * evolveBuff.count * 0.006f;
				}
			}
			// The base damage is read without smart modifiers so the damage modifier does not feed
			// into its own value.
			damageModifier.value = attributes.GetCalculatedValueWithoutSmartModifier(AttributeType.WeaponBulletDamage) * damageBonus;
			protectionModifier.value = protectionBonus;
			// Bleed and burn spawn a blood effect once per buff period; the quaternion is a 90
			// degree rotation around the X axis.
			if (buffs[(int)BuffType.Bleed].isActive && lastBleedTime < Time.time)
			{
				lastBleedTime = Time.time + buffs[(int)BuffType.Bleed].period;
				avatarManager.gameManager.EffectManager.EmitFromPool("Meat", character.transform.localPosition, new Quaternion(0.70710677f, 0f, 0f, 0.70710677f));
			}
			if (buffs[(int)BuffType.Burn].isActive && lastBurnTime < Time.time)
			{
				lastBurnTime = Time.time + buffs[(int)BuffType.Burn].period;
				avatarManager.gameManager.EffectManager.EmitFromPool("Meat", character.transform.localPosition, new Quaternion(0.70710677f, 0f, 0f, 0.70710677f));
			}
			// Dead or finishing avatars are never stunned, and neither is one using a consumable
			// that grants Shield or Berserk.
			bool canBeStunned = CurrentState != State.Dead && CurrentState != State.Finishing;
			if (CurrentState == State.UsingConsumable)
			{
				ItemData data = Client.MonoBehaviours.Settings.Instance.itemSettings.Items[chosenConsumable].data;
				canBeStunned = data.buff != BuffType.Shield && data.buff != BuffType.Berserk;
			}
			// While shielded the bounding sphere moves to the Player layer, which hitMask does not
			// exclude, so rays hit it and ProcessHit shows shield effects; otherwise it returns to
			// the excluded Bounding layer.
			if (buffs[(int)BuffType.Shield].isActive && character.boundingSphere.layer == boundingLayer)
			{
				character.boundingSphere.layer = shieldLayer;
			}
			else if (!buffs[(int)BuffType.Shield].isActive && character.boundingSphere.layer == shieldLayer)
			{
				character.boundingSphere.layer = boundingLayer;
			}
			if (canBeStunned)
			{
				if (buffs[(int)BuffType.Stun].isActive)
				{
					CurrentState = State.Stunned;
				}
				else if (CurrentState == State.Stunned)
				{
					// The field is written directly to skip the setter, so lastState is not
					// overwritten before the knee or foot state is chosen.
					currentState = lastState;
					if (HasKneeStateBuff)
					{
						SetKneeState();
					}
					else
					{
						RiseFromKnees();
						CurrentState = State.Foot;
					}
				}
			}
			if (isLocalAvatar)
			{
				avatarManager.gameManager.HUD.consumables.SetStunned(CurrentState == State.Stunned);
				avatarManager.gameManager.HUD.consumables.SetEnabled(CurrentState == State.Foot || CurrentState == State.Knee);
			}
			// Active buffs take a pooled effect once, if the avatar is visible, and parent it by
			// buff type; an effect that resumes after inactivity is replayed. Inactive buffs stop
			// their particles on the first inactive frame and return the effect to the pool after
			// more than 0.7 seconds.
			for (int j = 0; j < buffs.Count; j++)
			{
				if (buffs[j] == null)
				{
					continue;
				}
				if (buffs[j].isActive && CurrentState != State.Dead)
				{
					if (!buffEffects[j].transform)
					{
						if (Visible)
						{
							avatarManager.gameManager.EffectManager.PopEffect((BuffType)j, out buffEffects[j].transform, out buffEffects[j].particleSystems, out buffEffects[j].audioSource);
							if (buffEffects[j].transform != null)
							{
								switch (j)
								{
								case (int)BuffType.Stun:
									buffEffects[j].transform.SetParent(character.head.GetChild(0), false);
									break;
								case (int)BuffType.KneeStateRegen:
								{
									buffEffects[j].transform.SetParent(character.transform);
									Vector3 position = character.transform.position;
									position.y = 0.1f;
									buffEffects[j].transform.position = position;
									break;
								}
								case (int)BuffType.FinishingAdrenaline:
									buffEffects[j].transform.SetParent(character.transform);
									buffEffects[j].transform.position = character.transform.position + Vector3.up * 0.2f;
									break;
								default:
									buffEffects[j].transform.SetParent(character.effectTransform, false);
									break;
								}
							}
						}
					}
					else if (buffs[j].inactiveTime != 0f && buffEffects[j].particleSystems != null && Visible)
					{
						for (int k = 0; k < buffEffects[j].particleSystems.Length; k++)
						{
							buffEffects[j].particleSystems[k].Play();
						}
					}
					buffs[j].inactiveTime = 0f;
				}
				else
				{
					if (buffs[j].inactiveTime == 0f && buffEffects[j].particleSystems != null)
					{
						for (int l = 0; l < buffEffects[j].particleSystems.Length; l++)
						{
							buffEffects[j].particleSystems[l].Stop();
						}
					}
					buffs[j].inactiveTime += Time.deltaTime;
					if (buffEffects[j].transform != null && buffs[j].inactiveTime > 0.7f)
					{
						avatarManager.gameManager.EffectManager.PushEffect((BuffType)j, buffEffects[j].transform, buffEffects[j].particleSystems, buffEffects[j].audioSource);
						buffEffects[j].transform = null;
						buffEffects[j].particleSystems = null;
					}
				}
			}
			SetInvisibleFlag(InvisibleFlags.Skill, buffs[(int)BuffType.Invisibility].isActive);
			switch (CurrentState)
			{
			case State.Dead:
				break;
			// While avatarStoppedTime lies ahead, a walking avatar neither moves, aims nor
			// attacks.
			case State.Foot:
			{
				animator.SetFootState(FootState == FootState.Crouch);
				if (Time.time < avatarStoppedTime)
				{
					break;
				}
				Move();
				Look();
				bool meleePressed = (Buttons & Buttons.Melee) != 0;
				bool canFinish = CanFinishEnemy != null && (Buttons & (Buttons.Fire | Buttons.Melee)) != 0 && CanFinishEnemy.CurrentState != State.Finishing && CanFinishEnemy.character != null;
				// Attributes and the loaded weapon are reset when a finish starts or when melee
				// mode toggles; leaving melee mode is allowed only 1.5 seconds after the last
				// toggle.
				if (canFinish || (meleePressed != IsMeleeHit && (!IsMeleeHit || meleeHitTimer >= 1.5f)))
				{
					meleeHitTimer = 0f;
					IsMeleeHit = !canFinish && meleePressed;
					CalculateAttributes();
					ResetWeapon(true);
				}
				weaponVisible = true;
				if (canFinish)
				{
					FinishingKiller(CanFinishEnemy);
				}
				else if (!IsMeleeHit && Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) >= 0)
				{
					Weapon();
				}
				else
				{
					Melee();
				}
				UpdateVisibilityInStealthZone();
				break;
			}
			case State.InVehicle:
				WeaponVisible = false;
				animator.SetInVehicleState();
				UpdateInVehicle();
				SetInvisibleFlag(InvisibleFlags.StealthZone, enabled: false);
				break;
			case State.UsingConsumable:
			{
				ConsumableItemData consumableItemData = (ConsumableItemData)Client.MonoBehaviours.Settings.Instance.itemSettings.Items[chosenConsumable].data;
				Move();
				if (consumableItemData.target != ConsumableTarget.Self)
				{
					// Aimed consumables turn from the look direction toward the wish direction
					// over at most half a second. Example: a 1.2 second use turns over 0.5 seconds
					// and is half turned at 0.25 seconds; Direction targets face the wish
					// direction at once.
					float turnDuration = Mathf.Min(consumableUseEndTime - consumableUseStartTime, 0.5f);
					float turnProgress = Mathf.Min(1f, (avatarManager.gameManager.GameTime - consumableUseStartTime) / turnDuration);
					if (turnProgress > 1f)
					{
						turnProgress = 1f;
					}
					Vector3 rotationDirection = ((consumableItemData.target != ConsumableTarget.Direction) ? Vector3.Slerp(LookDirection, WishDirection, turnProgress) : WishDirection);
					character.transform.localRotation = Quaternion.LookRotation(rotationDirection);
				}
				if (stateChanged)
				{
					animator.SetUsingConsumableState(consumableItemData.animationType);
					WeaponVisible = consumableItemData.animationType == ConsumableAnimationType.Roll;
					GameObject consumablePrefab = Resources.Load<GameObject>("Prefabs/Consumables/" + consumableItemData.name);
					if (consumablePrefab != null)
					{
						consumableObject = UnityEngine.Object.Instantiate(consumablePrefab, character.weapon);
					}
					if (consumableItemData.showEnemyDirectionLine && !isLocalAvatar)
					{
						consumableEnemyDirectionLine = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/RocketEnemyZone"), character.transform, false);
					}
				}
				// When the use time runs out for the first time, the local avatar reports the use,
				// spends the item unless it is a skill and starts the HUD cooldown from the item
				// modifier; a positive DelayAfterUsage then extends the end time once, and the
				// next expiry ends the use.
				if (consumableUseEndTime <= avatarManager.gameManager.GameTime)
				{
					LookDirection = WishDirection;
					ConsumableItemData usedConsumableData = (ConsumableItemData)Client.MonoBehaviours.Settings.Instance.itemSettings.Items[chosenConsumable].data;
					if (!delayAfterUsage)
					{
						if (isLocalAvatar)
						{
							avatarManager.gameManager.SendAnalyticsUseConsumable(usedConsumableData);
							if (!usedConsumableData.Skill)
							{
								Inventory[chosenConsumable]--;
							}
							float cooldown = 0f;
							if (GetItemModifier(chosenConsumable, out var itemModifier))
							{
								cooldown = itemModifier.cooldown;
							}
							avatarManager.gameManager.HUD.consumables.SetCooldown(chosenConsumable, cooldown);
						}
						if (usedConsumableData.DelayAfterUsage > 0f)
						{
							consumableUseEndTime = avatarManager.gameManager.GameTime + usedConsumableData.DelayAfterUsage;
							delayAfterUsage = true;
							if (usedConsumableData.name == "Rocket")
							{
								PlayRocketEffects();
							}
						}
						else
						{
							StopUsingConsumable();
						}
					}
					else
					{
						StopUsingConsumable();
					}
					// A Gush consumable moves straight into the Gush state, which lasts
					// EffectDuration beyond the end time.
					if (usedConsumableData.effect == ConsumableEffect.Gush)
					{
						ApplyGush(chosenConsumable, consumableUseEndTime + usedConsumableData.EffectDuration);
					}
					// Self-targeted effects are applied only by the local avatar or a bot: the
					// local avatar requests healing buffs from the server, also for the modifier's
					// item, while bots set the buff directly; self explosions are requested and
					// also applied to bots.
					if (usedConsumableData.target == ConsumableTarget.Self && (isLocalAvatar || IsBot))
					{
						if (usedConsumableData.buff != BuffType.None && usedConsumableData.effect == ConsumableEffect.Healing)
						{
							if (isLocalAvatar)
							{
								avatarManager.gameManager.RequestApplyBuff(chosenConsumable);
								if (GetItemModifier(chosenConsumable, out var itemModifier) && itemModifier.buff != BuffType.None)
								{
									avatarManager.gameManager.RequestApplyBuff(itemModifier.item);
								}
							}
							else if (IsBot)
							{
								SetBuffDuration(usedConsumableData.buff, usedConsumableData.buffTicks, usedConsumableData.buffPeriod, usedConsumableData.buffAmount);
							}
						}
						else if (usedConsumableData.effect == ConsumableEffect.Explosion)
						{
							avatarManager.gameManager.RequestExplosion(id, chosenConsumable, character.transform.localPosition, usedConsumableData.EffectRadius, (int)usedConsumableData.EffectHealth, id, usedConsumableData.buff != BuffType.None);
							avatarManager.gameManager.BotManager.ExplodeBots(id, character.transform.localPosition, usedConsumableData.EffectRadius, (int)usedConsumableData.EffectHealth, usedConsumableData.buff, usedConsumableData.buffAmount, usedConsumableData.buffPeriod, usedConsumableData.buffTicks, usedConsumableData.buffMaxAmount);
						}
					}
					// Aimed explosions that are not projectiles resolve at once with a sphere cast
					// from the character center as a bow hit.
					if (usedConsumableData.target == ConsumableTarget.Direction && usedConsumableData.effect == ConsumableEffect.Explosion && !usedConsumableData.Projectile)
					{
						Shoot(chosenConsumable, (int)usedConsumableData.EffectHealth, usedConsumableData.ReachDistance, character.center.transform.position, HitType.Bow);
						animator.WeaponState = CurWeaponState;
					}
					if (usedConsumableData.target == ConsumableTarget.Self && usedConsumableData.effect == ConsumableEffect.Drone && isLocalAvatar)
					{
						avatarManager.gameManager.RequestApplyBuff(chosenConsumable);
					}
					pendingConsumable = -1;
				}
				break;
			}
			case State.Dash:
				animator.SetUsingConsumableState(ConsumableAnimationType.Dash);
				if (dashEndTime <= avatarManager.gameManager.GameTime)
				{
					CurrentState = State.Foot;
				}
				break;
			// The roll animation plays until 0.7 seconds before the end, then the walking
			// animation takes over until the state returns to Foot.
			case State.Roll:
				if (avatarManager.gameManager.GameTime < dashEndTime - 0.7f)
				{
					animator.SetUsingConsumableState(ConsumableAnimationType.Roll);
				}
				else
				{
					animator.SetFootState(FootState == FootState.Crouch);
				}
				if (dashEndTime <= avatarManager.gameManager.GameTime)
				{
					CurrentState = State.Foot;
				}
				break;
			case State.Stunned:
				animator.SetStunState();
				// Pushing the stop time forward each frame keeps the avatar blocked for whatever
				// stop time remained when the stun began.
				avatarStoppedTime += Time.deltaTime;
				break;
			case State.Gush:
				Move();
				Look();
				weaponVisible = true;
				UpdateVisibilityInStealthZone();
				Gush();
				// When the gush ends the state and consumable selection are cleared and the weapon
				// held before the gush is reloaded.
				if (consumableApplyEndTime <= avatarManager.gameManager.GameTime)
				{
					CurrentState = State.Foot;
					chosenConsumable = -1;
					pendingConsumable = -1;
					LoadWeapon(weaponBeforeGush);
				}
				break;
			case State.Parachute:
				animator.SetParachute();
				// Only a locally simulated avatar descends, at 1.65 units per second, until a ray
				// 3 units down hits layer 0; then the parachute plays its end animation and the
				// avatar walks.
				if (isEnabledLocalTransformSimulation)
				{
					characterController.Move(new Vector3(0f, -1.65f * Time.deltaTime, 0f));
					if (Physics.Raycast(character.transform.position, Vector3.down, 3f, 1))
					{
						parachuteAnim.SetBool("End", value: true);
						animator.SetFootState(false);
						CurrentState = State.Foot;
					}
				}
				break;
			case State.Knee:
				animator.SetKneeState();
				// Kneeling drops the invisibility buff and target lock each frame, and movement
				// waits out the rise or kneel delay.
				buffs[(int)BuffType.Invisibility].isActive = false;
				TargetLocked = false;
				if (Time.time < avatarStoppedTime)
				{
					break;
				}
				Move();
				Look();
				UpdateVisibilityInStealthZone();
				break;
			case State.Finishing:
			{
				// A missing or dead opponent ends the sequence for this side at once.
				if (finishingStateInfo.opponent == null || finishingStateInfo.opponent.character == null || finishingStateInfo.opponent.CurrentState == State.Dead)
				{
					CancelFinishing();
					break;
				}
				// Attack buttons are cleared so no shot or melee toggle fires during the sequence.
				Buttons &= ~Buttons.Fire;
				Buttons &= ~Buttons.Melee;
				if (!finishingStateInfo.isKiller)
				{
					animator.SetMovement(0f, 0f);
				}
				finishingStateInfo.stateTime += Time.deltaTime;
				if (isLocalAvatar)
				{
					float yaw = finishingStateInfo.targetRotation.eulerAngles.y + finishingStateInfo.cameraAngle;
					Vector3 defaultTarget = finishingStateInfo.opponent.character.transform.position;
					if (!finishingStateInfo.isKiller)
					{
						yaw += 180f;
						defaultTarget = character.transform.position;
					}
					avatarManager.gameManager.CameraController.StartFinishing(yaw, defaultTarget);
				}
				animator.SetFinishingState();
				// Approach phase for the killer: it faces the opponent, animates from the nav
				// agent's velocity and is teleported to the path end after 3 seconds; reaching the
				// path end exactly ends the phase.
				if (!finishingStateInfo.isTargetPosition)
				{
					Vector3 forward = finishingStateInfo.opponent.character.transform.position - character.transform.position;
					forward.y = 0f;
					Quaternion towardOpponent = Quaternion.LookRotation(forward);
					character.transform.rotation = Quaternion.Slerp(character.transform.rotation, towardOpponent, Time.deltaTime * 10f);
					float forwardSpeed = Vector3.Dot(navMeshAgent.velocity, character.transform.forward);
					float sideSpeed = Vector3.Dot(navMeshAgent.velocity, character.transform.right);
					animator.SetMovement(forwardSpeed, sideSpeed);
					if (finishingStateInfo.stateTime > 3f && !finishingStateInfo.isTargetPosition)
					{
						character.transform.position = navMeshAgent.pathEndPosition;
					}
					finishingStateInfo.isTargetPosition = character.transform.position == navMeshAgent.pathEndPosition;
					navMeshAgent.enabled = true;
					navMeshAgent.isStopped = false;
					animator.SetWeaponType(finishingStateInfo.weaponType);
				}
				else
				{
					// Once in place, the killer turns until within 15 degrees of the target yaw,
					// then snaps, picks a slower or faster speed when another avatar threatens
					// within the danger radius, and starts both animations at that speed.
					if (finishingStateInfo.isKiller && !finishingStateInfo.animStarted)
					{
						if (!IsBot)
						{
							navMeshAgent.enabled = false;
						}
						animator.SetMovement(0f, 0f);
						if (Math.Abs(character.transform.eulerAngles.y - finishingStateInfo.targetRotation.eulerAngles.y) > 15f)
						{
							character.transform.rotation = Quaternion.Lerp(character.transform.rotation, finishingStateInfo.targetRotation, Time.deltaTime * 10f);
							break;
						}
						character.transform.SetPositionAndRotation(finishingStateInfo.targetPosition, finishingStateInfo.targetRotation);
						bool inDanger = avatarManager.CheckAttackingAvatar(character.transform.position, Client.MonoBehaviours.Settings.Instance.kneeStateSettings.dangerCheckRadius, out var _);
						float finishingSpeed = ((!inDanger) ? 1f : Client.MonoBehaviours.Settings.Instance.kneeStateSettings.finishingSpeedOnDanger);
						finishingStateInfo.CorrectInfoBySpeed(finishingSpeed);
						character.transform.rotation = finishingStateInfo.targetRotation;
						animator.PlayFinishAnim(true, CharacterType, finishingStateInfo.weaponType, finishingSpeed, finishingStateInfo.universalAnim);
						animator.ApplyRootMotion = true;
						finishingStateInfo.opponent.PlayFinishingDeath(CharacterType, finishingStateInfo.weaponType, finishingSpeed);
						// The weapon stays hidden only for BigGuy or Scout with the default
						// finishing weapon type and a normal animation; the universal animation
						// always uses the melee weapon.
						WeaponVisible = finishingStateInfo.universalAnim || ((CharacterType != CharacterType.BigGuy && CharacterType != CharacterType.Scout) || finishingStateInfo.weaponType != default(FinishingAnimWeapon));
						if (finishingStateInfo.universalAnim)
						{
							LoadWeapon(Equipment.PeekItem(EquipmentSlotType.MeleeWeapon));
							animator.SetWeaponType(Client.Game.Items.WeaponType.Machete);
						}
						else
						{
							LoadCurrentWeapon();
							animator.SetWeaponType(finishingStateInfo.weaponType);
						}
						finishingStateInfo.animStarted = true;
						finishingStateInfo.animFinishTime = Time.time + finishingStateInfo.animLength;
					}
					if (!finishingStateInfo.animStarted || Time.time < finishingStateInfo.animFinishTime)
					{
						break;
					}
					animator.ApplyRootMotion = false;
					// After the animation the killer returns to knee or foot, restores collision
					// with the victim and, if it is the local avatar or owned by the local peer,
					// reports the finishing hit.
					if (finishingStateInfo.isKiller)
					{
						WishDirection = character.transform.forward;
						CanFinishEnemy = null;
						CurrentState = (HasKneeStateBuff ? State.Knee : State.Foot);
						Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, ignore: false);
						WeaponVisible = true;
						LoadCurrentWeapon();
						AvatarController opponent = finishingStateInfo.opponent;
						if (isLocalAvatar || peerId == avatarManager.LocalAvatarId)
						{
							avatarManager.gameManager.RequestFinishingHit(id, opponent.id);
						}
					}
					else if (Time.time - finishingStateInfo.animFinishTime > 2f)
					{
						avatarManager.gameManager.RequestFinishingHit(finishingStateInfo.opponent.id, id);
					}
				}
				break;
			}
			}
		}

		/// <summary>
		/// Removes the launcher handle, detaches the particle object so it stays in the world after
		/// consumableObject is destroyed, and shakes the camera briefly.
		/// </summary>
		private void PlayRocketEffects()
		{
			Transform handle = consumableObject.transform.Find("Handle");
			if (handle != null)
			{
				UnityEngine.Object.Destroy(handle.gameObject);
			}
			Transform particles = consumableObject.transform.Find("Particles");
			if (particles != null)
			{
				particles.SetParent(null, true);
				particles.gameObject.SetActive(value: true);
			}
			CameraShake.Shake(0.2f, 0.1f);
		}

		/// <summary>
		/// Overwrites the buff's period and amount; a tick count of zero or less deactivates it.
		/// </summary>
		internal void SetBuffDuration(BuffType type, int remainingTicks, float period, float amount)
		{
			int buffIndex = (int)type;
			buffs[buffIndex].isActive = remainingTicks > 0;
			buffs[buffIndex].buffType = type;
			buffs[buffIndex].period = period;
			buffs[buffIndex].amount = amount;
			int lastRemainingTicks = buffs[buffIndex].remainingTicks;
			buffs[buffIndex].remainingTicks = remainingTicks;
			ShowBuffEffect(type, (int)amount, remainingTicks, lastRemainingTicks);
		}

		/// <summary>
		/// Accumulates the amount on an active buff up to maxAmount, which is raised to at least
		/// amount; an inactive buff starts from zero. Example: amount 10, max 25: 10, 20, then 25.
		/// Kneeling avatars accept only knee regeneration, stun, bleed and burn.
		/// </summary>
		internal void AddBuff(BuffType type, int remainingTicks, float period, float amount, float maxAmount)
		{
			if (CurrentState == State.Knee && type != BuffType.KneeStateRegen && type != BuffType.Stun && type != BuffType.Bleed && type != BuffType.Burn)
			{
				return;
			}
			int buffIndex = (int)type;
			if (!buffs[buffIndex].isActive)
			{
				buffs[buffIndex].amount = 0f;
			}
			buffs[buffIndex].isActive = remainingTicks > 0;
			buffs[buffIndex].buffType = type;
			buffs[buffIndex].period = period;
			if (maxAmount < amount)
			{
				maxAmount = amount;
			}
			buffs[buffIndex].amount = Mathf.Min(buffs[buffIndex].amount + amount, maxAmount);
			int lastRemainingTicks = buffs[buffIndex].remainingTicks;
			buffs[buffIndex].remainingTicks = remainingTicks;
			ShowBuffEffect(type, (int)amount, remainingTicks, lastRemainingTicks);
		}

		/// <summary>
		/// A bleed label appears when its ticks fall, and a start effect named after the buff type
		/// plus Start plays when the ticks rise.
		/// </summary>
		private void ShowBuffEffect(BuffType type, int amount, int remainingTicks, int lastRemainingTicks)
		{
			if (type == BuffType.Bleed && remainingTicks < lastRemainingTicks && (isLocalAvatar || Visible))
			{
				avatarManager.gameManager.EffectManager.CreateDotLabel(character.head.position, amount);
			}
			if (remainingTicks > lastRemainingTicks)
			{
				avatarManager.gameManager.EffectManager.TryCreateEffect(type + "Start", character.transform, -1f);
			}
		}

		internal BuffInfo GetBuffInfo(BuffType type)
		{
			return buffs[(int)type];
		}

		/// <summary>
		/// Swaps the held weapon through the AvatarManager pool; the old weapon is made opaque,
		/// deactivated and returned, the new one is parented to the hand, matched to the current
		/// visibility and transparency and its recoil reset. Asking for the held item does nothing.
		/// </summary>
		private void LoadWeapon(int weaponId)
		{
			if (primaryWeapon != null && primaryWeapon.ItemId == weaponId)
			{
				return;
			}
			if (primaryWeapon != null)
			{
				primaryWeapon.transform.SetParent(null, false);
				TransparencyManager.MakeOpaque(primaryWeapon.materials);
				primaryWeapon.gameObject.SetActive(value: false);
				avatarManager.PushWeapon(primaryWeapon);
			}
			primaryWeapon = avatarManager.PopWeapon(weaponId);
			primaryWeapon.gameObject.SetActive(value: true);
			primaryWeapon.transform.SetParent(character.weapon, false);
			bool isVisible = ((!isLocalAvatar) ? (invisible == 0) : ((invisible & ~(int)InvisibleFlags.Skill) == 0));
			primaryWeapon.IsVisible = weaponVisible && isVisible;
			character.weaponBagOnBackLeft.gameObject.SetActive(primaryWeapon.IsVisible);
			character.weaponBagOnBackRight.gameObject.SetActive(primaryWeapon.IsVisible);
			character.currentWeapon = primaryWeapon;
			if (isWeaponTransparent)
			{
				TransparencyManager.MakeTransparent(primaryWeapon.materials);
				TransparencyManager.SetOpacity(primaryWeapon.materials, lastWeaponOpacity);
			}
			recoilController.Reset();
		}

		private void LoadSecondaryWeapon(int weaponId)
		{
			if (secondaryWeapon != null)
			{
				secondaryWeapon.transform.SetParent(null, false);
				TransparencyManager.MakeOpaque(secondaryWeapon.materials);
				secondaryWeapon.gameObject.SetActive(value: false);
				avatarManager.PushWeapon(secondaryWeapon);
			}
			secondaryWeapon = avatarManager.PopWeapon(weaponId);
			secondaryWeapon.gameObject.SetActive(value: true);
			secondaryWeapon.transform.SetParent(character.weapon, false);
			bool isVisible = ((!isLocalAvatar) ? (invisible == 0) : ((invisible & ~(int)InvisibleFlags.Skill) == 0));
			secondaryWeapon.IsVisible = weaponVisible && isVisible;
			character.weaponBagOnBackLeft.gameObject.SetActive(secondaryWeapon.IsVisible);
			character.weaponBagOnBackRight.gameObject.SetActive(secondaryWeapon.IsVisible);
			character.secondaryWeapon = secondaryWeapon;
			if (isWeaponTransparent)
			{
				TransparencyManager.MakeTransparent(secondaryWeapon.materials);
				TransparencyManager.SetOpacity(secondaryWeapon.materials, lastWeaponOpacity);
			}
			// The secondary weapon is moved to the back bag on the side opposite the primary.
			secondaryWeapon.transform.SetParent(character.isPrimaryOnLeft ? character.weaponBagOnBackRight : character.weaponBagOnBackLeft, false);
			secondaryWeapon.transform.localPosition = character.secondaryWeapon.backBagPositionOffset;
			secondaryWeapon.transform.localRotation = Quaternion.Euler(character.secondaryWeapon.backBagRotation);
		}

		/// <summary>
		/// Makes the loaded weapons match the equipment: a drone is spawned if equipped, the
		/// secondary is loaded or returned to the pool when it changed, and the primary or melee
		/// weapon is loaded if it differs from lastWeaponId, restarting readiness from NotReady.
		/// </summary>
		internal void ResetWeapon(bool isSwitch = false)
		{
			if (Equipment.PeekItem(EquipmentSlotType.Drone) >= 0 && drone == null)
			{
				GameObject dronePrefab = Resources.Load<GameObject>("Prefabs/Drone");
				drone = UnityEngine.Object.Instantiate(dronePrefab).GetComponent<Drone>();
				drone.transform.position = character.transform.position;
				drone.owner = character;
			}
			int weaponId = -1;
			int baseItemId = -1;
			// In melee mode, or with no primary equipped, the melee slot is used and no base item
			// is tracked for clips.
			if (!IsMeleeHit)
			{
				weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			}
			if (weaponId >= 0)
			{
				baseItemId = Client.MonoBehaviours.Settings.Instance.itemSettings.Items[weaponId].baseItem;
			}
			else
			{
				weaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
			}
			int secondaryWeaponId = Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
			if (lastSecondaryWeaponId != secondaryWeaponId)
			{
				if (secondaryWeaponId >= 0)
				{
					LoadSecondaryWeapon(secondaryWeaponId);
				}
				else if (secondaryWeapon != null)
				{
					secondaryWeapon.transform.SetParent(null, false);
					TransparencyManager.MakeOpaque(secondaryWeapon.materials);
					secondaryWeapon.gameObject.SetActive(value: false);
					avatarManager.PushWeapon(secondaryWeapon);
					secondaryWeapon = null;
				}
			}
			lastSecondaryWeaponId = secondaryWeaponId;
			if (lastWeaponId == weaponId)
			{
				return;
			}
			if (CurWeaponState == WeaponState.Reload)
			{
				CancelReloadWeapon();
			}
			// A clip is filled only the first time a base item is seen; the local player needs
			// more than one of it in inventory, while bots and remote avatars always get a full
			// clip.
			if (baseItemId >= 0 && !Clips.ContainsKey(baseItemId))
			{
				if ((Inventory.ContainsKey(baseItemId) && Inventory[baseItemId] > 1) || IsBot)
				{
					Clips[baseItemId] = (int)attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
				}
				else if (!isLocalAvatar && !IsBot)
				{
					Clips[baseItemId] = (int)attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
				}
			}
			nextShotTime = 0f;
			currentShot = 0;
			if (lastWeaponId != weaponId)
			{
				character.changeWeaponAudioSource.Play();
			}
			if (weaponId < 0)
			{
				weaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
			}
			LoadWeapon(weaponId);
			lastWeaponId = weaponId;
			Client.Game.Items.WeaponItemData weaponItemData = (Client.Game.Items.WeaponItemData)Client.MonoBehaviours.Settings.Instance.itemSettings.Items[weaponId].data;
			animator.SetWeaponType(weaponItemData.weaponType);
			CurWeaponState = WeaponState.NotReady;
			animator.WeaponState = WeaponState.NotReady;
		}

		internal void SwitchWeapon()
		{
			StartSwitch();
		}

		internal void SetGushWeapon()
		{
			weaponBeforeGush = lastWeaponId;
			LoadWeapon(avatarManager.gameManager.ItemManager.BarrageFireItemId);
		}

		/// <summary>
		/// Only reloads from Ready or NotReady. With more than one of the base item in inventory a
		/// timed reload starts; otherwise the primary weapon is unequipped and dropped from
		/// Inventory and Clips.
		/// </summary>
		internal void ReloadWeapon()
		{
			if (weaponState != WeaponState.Ready && weaponState != WeaponState.NotReady)
			{
				return;
			}
			int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			int baseItem = Client.MonoBehaviours.Settings.Instance.itemSettings.Items[weaponId].baseItem;
			if (Inventory.ContainsKey(baseItem) && Inventory[baseItem] > 1)
			{
				CurWeaponState = WeaponState.Reload;
				if (primaryWeapon == null)
				{
					Debug.LogError("weapon is null");
					return;
				}
				if (primaryWeapon.reloadAudioSource == null)
				{
					Debug.LogError("weapon.reloadAudioSource is null");
					return;
				}
				primaryWeapon.reloadAudioSource.Play();
			}
			else
			{
				avatarManager.gameManager.RequestLocalPlayerUnequip(EquipmentSlotType.PrimaryWeapon);
				Inventory.Remove(baseItem);
				Clips.Remove(baseItem);
			}
		}

		/// <summary>
		/// Cancelling moves to Disarmament, so the clip is not refilled.
		/// </summary>
		internal void CancelReloadWeapon()
		{
			if (weaponState == WeaponState.Reload)
			{
				CurWeaponState = WeaponState.Disarmament;
			}
		}

		/// <summary>
		/// Crouching ramps seatModeProgress up and standing ramps it down at
		/// stealthZoneVelocityApplySpeed per second, and the crouch speed bonus is blended from it.
		/// </summary>
		private void UpdatePlayerVelocity()
		{
			if (FootState == FootState.Crouch)
			{
				seatModeProgress += Time.deltaTime * Client.MonoBehaviours.Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
				if (seatModeProgress > 1f)
				{
					seatModeProgress = 1f;
				}
			}
			else
			{
				seatModeProgress -= Time.deltaTime * Client.MonoBehaviours.Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
				if (seatModeProgress < 0f)
				{
					seatModeProgress = 0f;
				}
			}
			seatModeVelocityModifier.value = Mathf.Lerp(0f, Client.MonoBehaviours.Settings.Instance.playerSettings.stealMovementSpeedAdd, seatModeProgress);
		}

		/// <summary>
		/// Fades the model between opaque and the stealth zone transparency. Fading in requires
		/// walking, crouched or under the skill, inside a hiding zone or, for the local avatar,
		/// under the skill alone; materials switch to transparent only when progress starts at
		/// exactly zero.
		/// </summary>
		private void UpdateStealthModeInvisible()
		{
			if (CurrentState == State.Foot && (FootState == FootState.Crouch || (invisible & (int)InvisibleFlags.Skill) != 0) && (stealthAvatarZoneInvisibleInfluence > 0 || ((invisible & (int)InvisibleFlags.Skill) != 0 && isLocalAvatar)))
			{
				if (0f.Equals(StealthModeInvisibleProgress))
				{
					MakeCharacterTransparent();
					DisableBuffEffects(clear: false);
					isWeaponTransparent = true;
				}
				StealthModeInvisibleProgress += Time.deltaTime * Client.MonoBehaviours.Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
				if (StealthModeInvisibleProgress > 1f)
				{
					StealthModeInvisibleProgress = 1f;
				}
				lastWeaponOpacity = Mathf.Lerp(1f, Client.MonoBehaviours.Settings.Instance.playerSettings.transparencyInStealthZone, StealthModeInvisibleProgress);
				SetCharacterOpacity(lastWeaponOpacity);
				return;
			}
			// Set only when progress was above zero and was clamped to zero this frame, so
			// materials go back to opaque once on the frame the fade ends.
			bool justBecameOpaque = StealthModeInvisibleProgress > 0f;
			StealthModeInvisibleProgress -= Time.deltaTime * Client.MonoBehaviours.Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
			if (StealthModeInvisibleProgress < 0f)
			{
				StealthModeInvisibleProgress = 0f;
			}
			else
			{
				justBecameOpaque = false;
			}
			if (justBecameOpaque)
			{
				MakeCharacterOpaque();
				EnableBuffEffects();
				isWeaponTransparent = false;
				return;
			}
			lastWeaponOpacity = Mathf.Lerp(1f, Client.MonoBehaviours.Settings.Instance.playerSettings.transparencyInStealthZone, StealthModeInvisibleProgress);
			SetCharacterOpacity(lastWeaponOpacity);
		}

		/// <summary>
		/// Decides the StealthZone flag for remote avatars, the local one is never hidden this way.
		/// A remote avatar is hidden only if it moves at most 1 unit per second, shares no hiding
		/// zone with the local avatar, is crouched and is more than 2 units away.
		/// </summary>
		private void UpdateVisibilityInStealthZone()
		{
			AvatarController localAvatar = avatarManager.LocalAvatar;
			if (isLocalAvatar || stealthAvatarZoneInvisibleInfluence == 0)
			{
				SetInvisibleFlag(InvisibleFlags.StealthZone, enabled: false);
				return;
			}
			if (localAvatar == null)
			{
				return;
			}
			if (Velocity.sqrMagnitude > 1f)
			{
				SetInvisibleFlag(InvisibleFlags.StealthZone, enabled: false);
				return;
			}
			for (int i = 0; i < stealthAvatarZoneInvisibleIds.Count; i++)
			{
				if (localAvatar.InInvisibleZone(stealthAvatarZoneInvisibleIds[i]))
				{
					SetInvisibleFlag(InvisibleFlags.StealthZone, enabled: false);
					return;
				}
			}
			SetInvisibleFlag(InvisibleFlags.StealthZone, FootState == FootState.Crouch && (localAvatar.character.transform.position - character.transform.position).sqrMagnitude > 4f);
		}

		/// <summary>
		/// The character controller moves the avatar only under local simulation, while animation
		/// always follows the horizontal velocity split into forward and sideways speed.
		/// </summary>
		private void Move()
		{
			if (isEnabledLocalTransformSimulation && characterController.enabled)
			{
				characterController.SimpleMove(Velocity);
			}
			Vector3 horizontalVelocity = new Vector3(Velocity.x, 0f, Velocity.z);
			float forwardSpeed = Vector3.Dot(character.transform.forward, horizontalVelocity);
			float sideSpeed = Vector3.Dot(character.transform.right, horizontalVelocity);
			animator.SetMovement(forwardSpeed, sideSpeed);
		}

		/// <summary>
		/// Rebuilds all attributes from scratch in a fixed order: base values, the movement smart
		/// modifiers, class passives, passive skills by condition, equipment, then damage and
		/// protection smart modifiers. Passives whose condition holds also try to stack their local
		/// buff.
		/// </summary>
		public void CalculateAttributes()
		{
			attributes.Clear();
			attributes.AddBaseAttributeValue(AttributeType.CameraHeightOffset, 0f);
			attributes.AddBaseAttributeValue(AttributeType.WeaponPreparationTime, 0f);
			attributes.AddBaseAttributeValue(AttributeType.WeaponDisarmamentTime, 0f);
			attributes.AddSmartModifier(AttributeType.PlayerVelocity, velocityModifier);
			attributes.AddSmartModifier(AttributeType.PlayerVelocity, seatModeVelocityModifier);
			ItemData passiveAbilities = Client.MonoBehaviours.Settings.Instance.GetCharacterSettings(CharacterType).passiveAbilities;
			attributes.AddModifiers(passiveAbilities, 1f);
			for (int i = 0; i < passiveSkills.Count; i++)
			{
				ItemData data = Client.MonoBehaviours.Settings.Instance.itemSettings.Items[passiveSkills[i]].data;
				if (!(data is PassiveSkill passiveSkill))
				{
					attributes.AddModifiers(data, 1f);
					continue;
				}
				switch (passiveSkill.condition)
				{
				case PassiveSkill.Condition.Kill:
					continue;
				case PassiveSkill.Condition.Always:
					attributes.AddModifiers(data, 1f);
					AddLocalBuff(passiveSkill.localBuffType);
					continue;
				case PassiveSkill.Condition.RifleEquip:
				{
					int primaryWeaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
					if (primaryWeaponId != avatarManager.gameManager.ItemManager.assaultRifleItemId && primaryWeaponId != avatarManager.gameManager.ItemManager.uziItemId)
					{
						continue;
					}
					attributes.AddModifiers(data, 1f);
					AddLocalBuff(passiveSkill.localBuffType);
					continue;
				}
				case PassiveSkill.Condition.HealthDecreasedBy10Percent:
				{
					// Scales the skill by whole tenths of health lost. Example: health 130 of 200
					// gives 10 minus 6.5, truncated to 3, so the modifiers apply three times; full
					// health adds nothing.
					int healthLossTenths = (int)(10f - 10f * health / MaxHealth);
					if (healthLossTenths <= 0)
					{
						continue;
					}
					attributes.AddModifiers(data, healthLossTenths);
					AddLocalBuff(passiveSkill.localBuffType);
					continue;
				}
				case PassiveSkill.Condition.HealthDecreasedBy70Percent:
					if (!(health <= MaxHealth * 0.3f))
					{
						continue;
					}
					attributes.AddModifiers(data, 1f);
					AddLocalBuff(passiveSkill.localBuffType);
					continue;
				}
			}
			// The animator is configured here, after equipment but before the last smart
			// modifiers, so it sees the new weapon timings and speed.
			Equipment.AddModifiers(attributes, IsMeleeHit);
			ConfigureAnimator();
			attributes.AddSmartModifier(AttributeType.WeaponBulletDamage, damageModifier);
			attributes.AddSmartModifier(AttributeType.Protection, protectionModifier);
		}

		private void ConfigureAnimator()
		{
			float modifiedVelocityAttribute = GetModifiedVelocityAttribute();
			float preparationTime = attributes.GetCalculatedValue(AttributeType.WeaponPreparationTime);
			float disarmamentTime = attributes.GetCalculatedValue(AttributeType.WeaponDisarmamentTime);
			float kneeStateRiseTime = Client.MonoBehaviours.Settings.Instance.kneeStateSettings.riseFromKneeTime;
			animator.Configure(modifiedVelocityAttribute, preparationTime, disarmamentTime, kneeStateRiseTime);
		}

		/// <summary>
		/// Aiming freezes during Preparation. With a target lock the aim points from the muzzle to
		/// TargetPosition; the look direction turns at most TurnSpeed radians per second, the body
		/// yaw follows it, and the horizontal part of LookDirection is then taken from the body's
		/// forward while its vertical part is kept.
		/// </summary>
		private void Look()
		{
			Vector3 direction = WishDirection;
			if (weaponState == WeaponState.Preparation)
			{
				return;
			}
			if (TargetLocked && CurrentState != State.Knee)
			{
				Vector3 shotOrigin = ((primaryWeapon.bulletSpawn != null) ? primaryWeapon.bulletSpawn.position : character.center.position);
				direction = TargetPosition - shotOrigin;
				direction.Normalize();
			}
			Vector3 turnedDirection = Vector3.RotateTowards(LookDirection, direction, TurnSpeed * Time.deltaTime, 0f);
			LookDirection = turnedDirection;
			turnedDirection.y = 0f;
			Quaternion targetRotation = Quaternion.LookRotation(turnedDirection, Vector3.up);
			character.transform.rotation = Quaternion.Slerp(character.transform.rotation, targetRotation, Time.deltaTime * 12f);
			turnedDirection = character.transform.forward * turnedDirection.magnitude;
			LookDirection = new Vector3(turnedDirection.x, LookDirection.y, turnedDirection.z).normalized;
		}

		/// <summary>
		/// Fires the gush weapon from consumableAttributes instead of the avatar's own attributes,
		/// keeping the weapon Ready. Shots alternate between the two spawn points when a second one
		/// exists, and the delay is 60 over the fire rate. Example: 600 shots per minute gives 0.1
		/// seconds.
		/// </summary>
		private void Gush()
		{
			recoilController.SetRecoilParams(consumableAttributes.GetCalculatedValue(AttributeType.WeaponRecoilReturn), consumableAttributes.GetCalculatedValue(AttributeType.WeaponRecoilMaxError));
			CurWeaponState = WeaponState.Ready;
			if (nextShotTime <= Time.time)
			{
				if (isLocalAvatar)
				{
					avatarManager.gameManager.CameraController.Fire(consumableAttributes);
				}
				gushLeftShot = !gushLeftShot;
				primaryWeapon.PlayShot();
				EffectManager effectManager = avatarManager.gameManager.EffectManager;
				if (Visible || isLocalAvatar)
				{
					Vector3 position = primaryWeapon.bulletSpawn.position;
					Quaternion rotation = primaryWeapon.bulletSpawn.rotation;
					if (primaryWeapon.bulletSpawn2 != null && !gushLeftShot)
					{
						position = primaryWeapon.bulletSpawn2.position;
						rotation = primaryWeapon.bulletSpawn2.rotation;
					}
					effectManager.Emit(primaryWeapon.muzzleEffect, position, rotation, 1);
					effectManager.Emit(primaryWeapon.shellEffect, primaryWeapon.shellSpawn.position, primaryWeapon.shellSpawn.rotation, 1);
				}
				Vector3 bulletSpawnPoint = primaryWeapon.bulletSpawn.position;
				Vector3 direction = LookDirection;
				if (primaryWeapon.bulletSpawn2 != null && !gushLeftShot)
				{
					bulletSpawnPoint = primaryWeapon.bulletSpawn2.position;
				}
				direction = CalculateBulletDirection(direction, consumableAttributes.GetCalculatedValue(AttributeType.WeaponSpread));
				Vector3 end;
				float range = consumableAttributes.GetCalculatedValue(AttributeType.WeaponRange);
				if (Physics.Raycast(primaryWeapon.bulletSpawn.position + direction * 0.5f, direction, out var hitInfo, range, hitMask))
				{
					end = hitInfo.point;
					Vector3 hitPoint = hitInfo.point;
					Quaternion hitRotation = Quaternion.LookRotation(hitInfo.normal);
					float damage = consumableAttributes.GetCalculatedValue(AttributeType.WeaponBulletDamage);
					float critChance = consumableAttributes.GetCalculatedValue(AttributeType.CriticalDamageChance) * 0.01f;
					if (GetItemModifier(chosenConsumable, out var itemModifier))
					{
						critChance += itemModifier.critChance * 0.01f;
					}
					// A critical hit is rolled against the summed chance, with the item modifier's
					// bonus added in percent.
					bool isCritical = critChance >= UnityEngine.Random.value;
					if (isCritical)
					{
						damage *= consumableAttributes.GetCalculatedValue(AttributeType.CriticalDamageModifier) * 0.01f;
					}
					float piercing = consumableAttributes.GetCalculatedValue(AttributeType.ArmorPiercing) * 0.01f;
					AvatarController victimAvatar;
					HitResult hitResult = ProcessHit(hitInfo, hitPoint, hitRotation, chosenConsumable, damage, piercing, isCritical, out victimAvatar);
					if (hitResult != HitResult.Avatar)
					{
						PhysicMaterial sharedMaterial = hitInfo.collider.sharedMaterial;
						avatarManager.gameManager.GameAudioManager.PlayHitSound((sharedMaterial == null) ? null : sharedMaterial.name, hitInfo.point);
						if (sharedMaterial != null)
						{
							effectManager.EmitFromPool(sharedMaterial.name, hitInfo.point, primaryWeapon.bulletSpawn.rotation);
						}
					}
				}
				else
				{
					end = primaryWeapon.bulletSpawn.position + direction * 40f;
				}
				if (Visible || isLocalAvatar)
				{
					effectManager.Emit(primaryWeapon.tracerEffect, bulletSpawnPoint, end, 1, hitInfo.distance);
				}
				else
				{
					avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Shot, character.transform.position);
				}
				recoilController.AddRecoil(consumableAttributes.GetCalculatedValue(AttributeType.WeaponRecoil));
				nextShotTime = Time.time + 60f / consumableAttributes.GetCalculatedValue(AttributeType.WeaponFireRate);
			}
		}

		/// <summary>
		/// Adds a random point inside the unit sphere to the direction scaled by the cotangent of
		/// half the spread, giving a deviation of at most half the spread. Example: 10 degrees
		/// gives about 11.43, and an offset of length 1 tilts by about 5 degrees. Expects a unit
		/// direction.
		/// </summary>
		public static Vector3 CalculateBulletDirection(Vector3 originalDirection, float spread)
		{
			if (spread <= 0f)
			{
				return originalDirection;
			}
			Vector3 insideUnitSphere = UnityEngine.Random.insideUnitSphere;
			float cotHalfSpread = 1f / Mathf.Tan(spread * 0.5f * (Mathf.PI / 180f));
			return (originalDirection * cotHalfSpread + insideUnitSphere).normalized;
		}

		/// <summary>
		/// Runs the primary weapon each frame: load, readiness update, empty clip handling and
		/// firing. Clips are counted only for the local avatar, bots owned by the local peer and
		/// the balance test mode.
		/// </summary>
		private void Weapon()
		{
			Client.Game.Items.WeaponItemData weaponItemData = (Client.Game.Items.WeaponItemData)Client.MonoBehaviours.Settings.Instance.itemSettings.Items[Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon)].data;
			LoadWeapon(Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon));
			animator.SetWeaponType(weaponItemData.weaponType);
			UpdateWeaponState();
			if (weaponState == WeaponState.Ready)
			{
				character.currentWeapon.transform.rotation = Quaternion.Slerp(character.currentWeapon.transform.rotation, character.transform.rotation, Time.deltaTime * 2f);
			}
			int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			int baseItemId = ((weaponId >= 0) ? Client.MonoBehaviours.Settings.Instance.itemSettings.Items[weaponId].baseItem : (-1));
			// A weapon without a clip entry never fires.
			if (!Clips.ContainsKey(baseItemId))
			{
				return;
			}
			if (((avatarManager.LocalAvatar == this || avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest) || (IsBot && peerId == avatarManager.LocalAvatarId)) && CurWeaponState == WeaponState.Ready && Clips[baseItemId] == 0)
			{
				ReloadWeapon();
				return;
			}
			recoilController.SetRecoilParams(attributes.GetCalculatedValue(AttributeType.WeaponRecoilReturn), attributes.GetCalculatedValue(AttributeType.WeaponRecoilMaxError));
			if ((isLocalAvatar || (IsBot && peerId == avatarManager.LocalAvatarId)) && Clips[baseItemId] == 0)
			{
				currentShot = 0;
				return;
			}
			bool fire = (Buttons & Buttons.Fire) != 0;
			if (primaryWeapon.shotLoopAudioSource != null)
			{
				if (fire && !primaryWeapon.shotLoopAudioSource.isPlaying)
				{
					primaryWeapon.shotLoopAudioSource.Play();
				}
				else if (!fire)
				{
					primaryWeapon.shotLoopAudioSource.Stop();
				}
			}
			// Semi-automatic weapons fire only on the frame the button goes down, since the
			// previous frame's button state is kept in triggerState.
			if (weaponItemData.fireMode == FireMode.Semi)
			{
				fire &= !triggerState;
			}
			triggerState = (Buttons & Buttons.Fire) != 0;
			// A burst in progress keeps firing without the button until it completes.
			if (CurWeaponState == WeaponState.Ready && (fire || currentShot > 0) && nextShotTime <= Time.time)
			{
				float range = attributes.GetCalculatedValue(AttributeType.WeaponRange);
				AvatarController victimAvatar = null;
				Vector3 direction = Vector3.zero;
				if (Physics.Raycast(primaryWeapon.bulletSpawn.position + LookDirection * 0.5f, LookDirection, out var hitInfo, range, hitMask))
				{
					float distSqrToCamera = 0f;
					avatarManager.CheckHitAvatar(hitInfo.collider.gameObject, id, baseItemId, ref distSqrToCamera, false, out victimAvatar, false, false);
				}
				// With a target lock, a shot fires only when the aim ray hits an avatar.
				if (TargetLocked && victimAvatar == null)
				{
					return;
				}
				if (isLocalAvatar)
				{
					avatarManager.gameManager.CameraController.Fire(attributes);
				}
				animator.PlayShot();
				primaryWeapon.PlayShot();
				EffectManager effectManager = avatarManager.gameManager.EffectManager;
				Vector3 position = primaryWeapon.bulletSpawn.position;
				Quaternion rotation = primaryWeapon.bulletSpawn.rotation;
				if (Visible || isLocalAvatar)
				{
					effectManager.Emit(primaryWeapon.muzzleEffect, position, rotation, 1);
					effectManager.Emit(primaryWeapon.shellEffect, primaryWeapon.shellSpawn.position, primaryWeapon.shellSpawn.rotation, 1);
				}
				int bulletsPerShot = (int)attributes.GetCalculatedValue(AttributeType.WeaponBulletsCountPerShot);
				for (int i = 0; i < bulletsPerShot; i++)
				{
					direction = LookDirection;
					float spread = attributes.GetCalculatedValue(AttributeType.WeaponSpread);
					direction = CalculateBulletDirection(direction, spread + recoilController.Recoil);
					Vector3 end;
					float hitDistance = 10f;
					if (Physics.Raycast(primaryWeapon.bulletSpawn.position + direction * 0.5f, direction, out hitInfo, range, hitMask))
					{
						hitDistance = hitInfo.distance;
						BulletReceiver bulletReceiver = hitInfo.transform.GetComponent<BulletReceiver>();
						if (bulletReceiver != null)
						{
							bulletReceiver.OnAvatarBulletReceived?.Invoke(this);
						}
						end = hitInfo.point;
						Vector3 hitPoint = hitInfo.point;
						Quaternion hitRotation = Quaternion.LookRotation(hitInfo.normal);
						float damage = attributes.GetCalculatedValue(AttributeType.WeaponBulletDamage);
						bool isCritical = attributes.GetCalculatedValue(AttributeType.CriticalDamageChance) * 0.01f >= UnityEngine.Random.value;
						if (isCritical)
						{
							damage *= attributes.GetCalculatedValue(AttributeType.CriticalDamageModifier) * 0.01f;
						}
						float piercing = attributes.GetCalculatedValue(AttributeType.ArmorPiercing) * 0.01f;
						AvatarController bulletVictim;
						HitResult hitResult = ProcessHit(hitInfo, hitPoint, hitRotation, baseItemId, damage, piercing, isCritical, out bulletVictim);
						if (hitResult != HitResult.Avatar)
						{
							PhysicMaterial physicMaterial = hitInfo.collider.sharedMaterial;
							// When a pellet misses but the aim ray hit an avatar, up to 10
							// scattered rays toward that avatar look for a non-avatar surface to
							// show the impact on. The scatter radius is 3 times clamp01 of spread
							// plus recoil over 30, so 15 gives 1.5.
							if (hitResult == HitResult.No && victimAvatar != null)
							{
								physicMaterial = null;
								int attempt = 0;
								Vector3 victimPosition = victimAvatar.character.transform.position;
								Vector3 bulletSpawnPoint = primaryWeapon.bulletSpawn.position + LookDirection * 0.5f;
								while (attempt++ < 10)
								{
									Vector2 scatter = UnityEngine.Random.insideUnitCircle * Mathf.Clamp01((spread + recoilController.Recoil) / 30f) * 3f;
									Vector3 retryDirection = (victimPosition + new Vector3(scatter.x, 0f, scatter.y) - bulletSpawnPoint).normalized;
									if (!Physics.Raycast(bulletSpawnPoint, retryDirection, out var retryHitInfo, range, hitMask))
									{
										continue;
									}
									float retryDistSqrToCamera = 0f;
									AvatarController retryVictim = null;
									if (avatarManager.CheckHitAvatar(retryHitInfo.collider.gameObject, id, baseItemId, ref retryDistSqrToCamera, false, out retryVictim, false, false))
									{
										continue;
									}
									hitDistance = retryHitInfo.distance;
									end = retryHitInfo.point;
									physicMaterial = retryHitInfo.collider.sharedMaterial;
									break;
								}
							}
							avatarManager.gameManager.GameAudioManager.PlayHitSound((physicMaterial == null) ? null : physicMaterial.name, hitInfo.point);
							if (physicMaterial != null)
							{
								effectManager.EmitFromPool(physicMaterial.name, end, primaryWeapon.bulletSpawn.rotation);
							}
						}
					}
					else
					{
						end = primaryWeapon.bulletSpawn.position + direction * 40f;
						if (victimAvatar != null)
						{
							int attempt = 0;
							Vector3 victimPosition = victimAvatar.character.transform.position;
							Vector3 bulletSpawnPoint = primaryWeapon.bulletSpawn.position + LookDirection * 0.5f;
							while (attempt++ < 10)
							{
								Vector2 scatter = UnityEngine.Random.insideUnitCircle * Mathf.Clamp01((spread + recoilController.Recoil) / 30f) * 1.5f;
								Vector3 retryDirection = (victimPosition + new Vector3(scatter.x, 0f, scatter.y) - bulletSpawnPoint).normalized;
								if (!Physics.Raycast(bulletSpawnPoint, retryDirection, out var retryHitInfo, range, hitMask))
								{
									continue;
								}
								float retryDistSqrToCamera = 0f;
								AvatarController retryVictim = null;
								if (!avatarManager.CheckHitAvatar(retryHitInfo.collider.gameObject, id, baseItemId, ref retryDistSqrToCamera, false, out retryVictim, false, false))
								{
									hitDistance = retryHitInfo.distance;
									end = retryHitInfo.point;
									PhysicMaterial sharedMaterial = retryHitInfo.collider.sharedMaterial;
									avatarManager.gameManager.GameAudioManager.PlayHitSound((sharedMaterial == null) ? null : sharedMaterial.name, retryHitInfo.point);
									if (sharedMaterial != null)
									{
										effectManager.EmitFromPool(sharedMaterial.name, end, primaryWeapon.bulletSpawn.rotation);
									}
									break;
								}
							}
						}
					}
					if (Visible || isLocalAvatar)
					{
						effectManager.Emit(primaryWeapon.tracerEffect, position, end, 1, hitDistance);
						recoilController.AddRecoil(attributes.GetCalculatedValue(AttributeType.WeaponRecoil));
					}
					else
					{
						avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Shot, character.transform.position);
					}
				}
				// Remote avatars' clips are not decremented here, since their counts are not
				// tracked locally.
				if (isLocalAvatar || (IsBot && peerId == avatarManager.LocalAvatarId) || avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest)
				{
					Clips[baseItemId]--;
				}
				currentShot++;
				// Inside a burst the delay uses the burst rate, and after the last burst shot the
				// normal rate. Example: burst length 3 at 900 and fire rate 120 give 0.067 seconds
				// between the burst shots and 0.5 seconds after the third.
				if (currentShot >= (int)attributes.GetCalculatedValue(AttributeType.WeaponBurstLength))
				{
					currentShot = 0;
					nextShotTime = Time.time + 60f / attributes.GetCalculatedValue(AttributeType.WeaponFireRate);
				}
				else
				{
					nextShotTime = Time.time + 60f / attributes.GetCalculatedValue(AttributeType.WeaponBurstFireRate);
				}
			}
		}

		/// <summary>
		/// Only kills by consumable skills count; the victim is marked when a passive with
		/// AbilityHit condition and DeathMark action is found.
		/// </summary>
		public void DeathMark(int victimAvatarId, int weaponId)
		{
			ItemData item = Client.MonoBehaviours.Settings.Instance.itemSettings.GetItem(weaponId);
			if (item == null || item.slot != SlotType.Consumables || !((ConsumableItemData)item).Skill)
			{
				return;
			}
			for (int i = 0; i < passiveSkills.Count; i++)
			{
				if (Client.MonoBehaviours.Settings.Instance.itemSettings.Items[passiveSkills[i]].data is PassiveSkill passiveSkill && passiveSkill.condition == PassiveSkill.Condition.AbilityHit)
				{
					PassiveSkill.Action action = passiveSkill.action;
					if (action != PassiveSkill.Action.DeathMark)
					{
						continue;
					}
					markedAvatars.Add(victimAvatarId);
					return;
				}
			}
		}

		/// <summary>
		/// Resolves a hit instantly with a sphere cast of radius 1, always full piercing and always
		/// critical; bow hits play a fixed hit sound, and only weapon hits draw tracers.
		/// </summary>
		public void Shoot(int weaponId, int damage, float range, Vector3 bulletSpawnPosition, HitType hitType)
		{
			Vector3 lookDirection = LookDirection;
			Vector3 point;
			EffectManager effectManager = avatarManager.gameManager.EffectManager;
			if (Physics.SphereCast(bulletSpawnPosition, 1f, lookDirection, out var hitInfo, range, hitMask))
			{
				point = hitInfo.point;
				Vector3 position = hitInfo.point;
				Quaternion rotation = Quaternion.LookRotation(hitInfo.normal);
				HitResult hitResult = ProcessHit(hitInfo, position, rotation, weaponId, damage, 1f, isCritical: true, out var _);
				PhysicMaterial sharedMaterial = hitInfo.collider.sharedMaterial;
				switch (hitType)
				{
				case HitType.Weapon:
					if (hitResult != HitResult.Avatar)
					{
						avatarManager.gameManager.GameAudioManager.PlayHitSound((sharedMaterial == null) ? null : sharedMaterial.name, hitInfo.point);
					}
					break;
				case HitType.Bow:
					avatarManager.gameManager.GameAudioManager.PlayHitSound("BowHit", hitInfo.point, true);
					break;
				}
			}
			else
			{
				point = bulletSpawnPosition + lookDirection * 40f;
			}
			if (hitType == HitType.Weapon && (Visible || isLocalAvatar))
			{
				float hitDistance = hitInfo.distance;
				effectManager.Emit(EffectManager.EffectType.Tracer, bulletSpawnPosition, point, 1, hitDistance);
				effectManager.Emit(EffectManager.EffectType.TracerGlow, bulletSpawnPosition - new Vector3(0f, 1.5f, 0f), point, 1, hitDistance);
			}
		}

		/// <summary>
		/// Hits every collider within maxKnifeDistance of the character whose horizontal direction
		/// lies within maxKnifeAngle of the camera's horizontal direction; distance is measured to
		/// the collider's transform position. Colliders that are not avatars and not the character
		/// itself are passed to the mine manager.
		/// </summary>
		private void Melee()
		{
			int meleeWeaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
			LoadWeapon(meleeWeaponId);
			animator.SetWeaponType(Client.Game.Items.WeaponType.Machete);
			UpdateWeaponState();
			if ((Buttons & Buttons.Melee) == 0 || !(nextShotTime <= Time.time))
			{
				return;
			}
			animator.PlayShot();
			EffectManager effectManager = avatarManager.gameManager.EffectManager;
			Collider[] colliders = Physics.OverlapSphere(character.center.position, Client.MonoBehaviours.Settings.Instance.playerSettings.maxKnifeDistance, hitMask);
			float maxDistanceSqr = Client.MonoBehaviours.Settings.Instance.playerSettings.maxKnifeDistance;
			maxDistanceSqr *= maxDistanceSqr;
			Vector3 attackDirection = avatarManager.gameManager.CameraController.DirectionHorizontal;
			attackDirection.y = 0f;
			attackDirection.Normalize();
			foreach (Collider collider in colliders)
			{
				Vector3 toTarget = collider.transform.position - character.transform.position;
				if (toTarget.sqrMagnitude > maxDistanceSqr)
				{
					continue;
				}
				toTarget.y = 0f;
				toTarget.Normalize();
				if (!(Vector3.Angle(attackDirection, toTarget) > Client.MonoBehaviours.Settings.Instance.playerSettings.maxKnifeAngle))
				{
					float damage = attributes.GetCalculatedValue(AttributeType.WeaponBulletDamage);
					bool isCritical = attributes.GetCalculatedValue(AttributeType.CriticalDamageChance) * 0.01f >= UnityEngine.Random.value;
					if (isCritical)
					{
						damage *= attributes.GetCalculatedValue(AttributeType.CriticalDamageModifier) * 0.01f;
					}
					if (avatarManager.CheckHitAvatar(collider.gameObject, id, Equipment.PeekItem(EquipmentSlotType.MeleeWeapon), ref damage, isCritical, out var victimAvatar, true, true))
					{
						Vector3 hitPoint = victimAvatar.character.center.position;
						Vector3 toAttacker = character.center.transform.position - hitPoint;
						Quaternion hitRotation = Quaternion.LookRotation(toAttacker);
						if (victimAvatar.Visible || victimAvatar.isLocalAvatar)
						{
							if (victimAvatar.buffs[(int)BuffType.Shield].isActive)
							{
								hitPoint += toAttacker;
								effectManager.Emit(EffectManager.EffectType.ShieldHit, hitPoint, hitRotation, 1);
								effectManager.Emit(EffectManager.EffectType.ShieldHitGlow, hitPoint, hitRotation, 1);
							}
							else
							{
								effectManager.EmitFromPool("Meat", hitPoint, hitRotation);
								if (isLocalAvatar || avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest)
								{
									effectManager.CreateDamageLabel(character.transform.position, collider.transform.position, (int)damage, isCritical);
								}
							}
						}
					}
					else if (collider.gameObject != character.gameObject)
					{
						avatarManager.gameManager.mineManager.ProcessHit(collider.gameObject, id, damage);
					}
				}
			}
			nextShotTime = Time.time + 60f / attributes.GetCalculatedValue(AttributeType.WeaponFireRate);
		}

		/// <summary>
		/// Resolves one hit against avatar, then vehicle, then mine, returning the first that
		/// accepts it. Damage gets the stealth bonus while in any stealth zone, for example 40 with
		/// a 25 percent bonus becomes 50.
		/// </summary>
		private HitResult ProcessHit(RaycastHit hitInfo, Vector3 position, Quaternion rotation, int curWeapon, float damage, float piercing, bool isCritical, out AvatarController victimAvatar)
		{
			if (stealthAvatarZoneInfluence != 0)
			{
				damage += damage * attributes.GetCalculatedValue(AttributeType.RelativeStealthDamageBonus) * 0.01f;
			}
			EffectManager effectManager = avatarManager.gameManager.EffectManager;
			if (avatarManager.CheckHitAvatar(hitInfo.collider.gameObject, id, curWeapon, ref damage, isCritical, out victimAvatar, false, true))
			{
				if (Visible || isLocalAvatar)
				{
					if (hitInfo.collider.gameObject.name == "BoundingSphere")
					{
						effectManager.Emit(EffectManager.EffectType.ShieldHit, position, rotation, 1);
						effectManager.Emit(EffectManager.EffectType.ShieldHitGlow, position, rotation, 1);
					}
					else
					{
						effectManager.EmitFromPool("Meat", position, rotation);
						// The label estimates damage after armor: the piercing share bypasses
						// armor and the rest counts only beyond the victim's armor, plus an active
						// Injury amount. Example: 40 damage, piercing 0.25, armor 20 gives 10 plus
						// 10, then 25 with Injury 5.
						float shownDamage = damage * piercing;
						float armoredDamage = damage - shownDamage;
						int armor = victimAvatar.Armor;
						if (armoredDamage > armor)
						{
							shownDamage += armoredDamage - armor;
						}
						BuffInfo buffInfo = victimAvatar.GetBuffInfo(BuffType.Injury);
						if (buffInfo.isActive)
						{
							shownDamage += buffInfo.amount;
						}
						if (isLocalAvatar || avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest)
						{
							effectManager.CreateDamageLabel(character.transform.position, position, (int)shownDamage, isCritical);
						}
					}
				}
				return HitResult.Avatar;
			}
			if (avatarManager.gameManager.VehicleManager.ProcessVehicleHit(hitInfo.collider.gameObject, id, (int)damage))
			{
				effectManager.Emit(EffectManager.EffectType.Dust, position, rotation, 4);
				effectManager.Emit(EffectManager.EffectType.Concrete, position, rotation, 5);
				return HitResult.Vehicle;
			}
			if (avatarManager.gameManager.mineManager.ProcessHit(hitInfo.collider.gameObject, id, damage))
			{
				effectManager.Emit(EffectManager.EffectType.Dust, position, rotation, 4);
				effectManager.Emit(EffectManager.EffectType.Concrete, position, rotation, 5);
				return HitResult.Mine;
			}
			return HitResult.No;
		}

		/// <summary>
		/// Keeps the character pinned to its seat transform every frame while in a vehicle.
		/// </summary>
		private void UpdateInVehicle()
		{
			Transform seatTransform = avatarManager.gameManager.VehicleManager.GetVehicle(VehicleId).GetSeat(VehicleSeatId).transform;
			character.transform.position = seatTransform.position;
			character.transform.rotation = seatTransform.rotation;
		}

		internal void TryEnterInNearestVehicle()
		{
			Client.Game.Vehicle.Vehicle nearestVehicleInRange = avatarManager.gameManager.VehicleManager.GetNearestVehicleInRange(character.transform.position, MaxVehicleEnterDistance);
			if (nearestVehicleInRange != null)
			{
				EnterInVehicle(nearestVehicleInRange);
			}
		}

		/// <summary>
		/// Requires Foot state and throws otherwise. Seat id 0 takes any empty seat; a specific
		/// occupied seat goes to the higher avatar id, whose owner keeps it if higher than this
		/// avatar, otherwise is made to leave. A seat avatarId of 0 means empty.
		/// </summary>
		internal void EnterInVehicle(Client.Game.Vehicle.Vehicle vehicle, int seatId = 0)
		{
			if (CurrentState != State.Foot)
			{
				throw new Exception($"{"EnterInVehicle"} allowed only in {State.Foot} state! Current state: {CurrentState}");
			}
			if (vehicle.Destroyed)
			{
				return;
			}
			vehicle.headlights.SetActive(value: true);
			if (seatId == 0)
			{
				Client.Game.Vehicle.Vehicle.Seat seat = vehicle.TryGetEmptySeat();
				if (seat == null)
				{
					return;
				}
				seat.avatarId = id;
				VehicleSeatId = seat.id;
			}
			else
			{
				Client.Game.Vehicle.Vehicle.Seat seat = vehicle.GetSeat(seatId);
				if (seat.avatarId == 0)
				{
					seat.avatarId = id;
					VehicleSeatId = seatId;
				}
				else
				{
					if (seat.avatarId > id)
					{
						return;
					}
					avatarManager.GetAvatar(seat.avatarId).LeaveFromVehicle();
					seat.avatarId = id;
					VehicleSeatId = seatId;
				}
			}
			CurrentState = State.InVehicle;
			VehicleId = vehicle.Id;
			ResetZonesInfluence();
			stealthAvatarZoneInvisibleIds.Clear(false);
		}

		/// <summary>
		/// Requires InVehicle and a seat still held by this avatar, throwing otherwise; the avatar
		/// is placed at the seat's exit facing its forward. In Tutorial mode leaving the vehicle
		/// kills the avatar.
		/// </summary>
		internal void LeaveFromVehicle()
		{
			if (CurrentState != State.InVehicle)
			{
				throw new Exception(string.Format("{0} allowed only in {1} state!", "LeaveFromVehicle", State.InVehicle));
			}
			Client.Game.Vehicle.Vehicle vehicle = avatarManager.gameManager.VehicleManager.GetVehicle(VehicleId);
			vehicle.headlights.SetActive(value: false);
			Client.Game.Vehicle.Vehicle.Seat seat = vehicle.GetSeat(VehicleSeatId);
			if (seat.avatarId != id)
			{
				throw new Exception("Invalid player vehicle data!");
			}
			characterController.enabled = true;
			seat.avatarId = 0;
			CurrentState = State.Foot;
			VehicleId = 0;
			VehicleSeatId = 0;
			character.transform.position = seat.exitTransform.position;
			WishDirection = seat.exitTransform.forward;
			if (avatarManager.gameManager.gameMode == GameManager.GameMode.Tutorial)
			{
				Health = 0;
				OnDeath(Vector3.zero);
			}
		}

		/// <summary>
		/// Starts a timed consumable use; consumableUsageIndex is a byte, so it wraps from 255 to
		/// 0, and attack consumables add to attackConumablesUsed.
		/// </summary>
		internal void UseConsumable(float endTime)
		{
			CurrentState = State.UsingConsumable;
			consumableUseStartTime = avatarManager.gameManager.GameTime;
			consumableUseEndTime = endTime;
			delayAfterUsage = false;
			consumableUsageIndex++;
			ConsumableItemData consumableItemData = (ConsumableItemData)Client.MonoBehaviours.Settings.Instance.itemSettings.Items[chosenConsumable].data;
			if (consumableItemData.effect == ConsumableEffect.Explosion || consumableItemData.effect == ConsumableEffect.Mine || consumableItemData.effect == ConsumableEffect.Turret || consumableItemData.effect == ConsumableEffect.Gush)
			{
				attackConumablesUsed++;
			}
			if (consumableItemData.usageAudioClip != null)
			{
				character.useConsumableAudioSource.clip = consumableItemData.usageAudioClip;
				character.useConsumableAudioSource.Play();
			}
		}

		/// <summary>
		/// Attributes for the gush are rebuilt from the item alone, and the gush weapon replaces
		/// the held one until consumableApplyEndTime.
		/// </summary>
		internal void ApplyGush(int itemId, float endTime)
		{
			CurrentState = State.Gush;
			consumableInApply = itemId;
			consumableApplyEndTime = endTime;
			consumableAttributes.Clear();
			ItemData data = Client.MonoBehaviours.Settings.Instance.itemSettings.Items[itemId].data;
			consumableAttributes.AddModifiers(data, 1f);
			SetGushWeapon();
		}

		public Vector3 DashEndPosition { get; protected set; }

		/// <summary>
		/// The dash effect lasts until endTime and is shown only when the dash starts, for a living
		/// avatar visible to this client.
		/// </summary>
		internal void Dash(float endTime, Vector3 endPosition)
		{
			dashEndTime = endTime;
			DashEndPosition = endPosition;
			bool isVisible = ((!isLocalAvatar) ? (invisible == 0) : ((invisible & ~(int)InvisibleFlags.Skill) == 0));
			if (CurrentState != State.Dash && CurrentState != State.Dead && isVisible)
			{
				avatarManager.gameManager.EffectManager.CreateEffect("Dash", character.effectTransform, endTime - avatarManager.gameManager.GameTime);
			}
			CurrentState = State.Dash;
		}

		/// <summary>
		/// A repeated roll whose end time lies within 0.25 seconds of the current one only updates
		/// the end position.
		/// </summary>
		internal void Roll(float endTime, Vector3 endPosition)
		{
			DashEndPosition = endPosition;
			if (CurrentState == State.Roll && Mathf.Abs(dashEndTime - endTime) < 0.25f)
			{
				return;
			}
			dashEndTime = endTime;
			CurrentState = State.Roll;
		}

		internal void Parachute()
		{
			if (parachuteAnim == null)
			{
				GameObject parachute = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/parachute"), character.transform);
				parachute.transform.localPosition = Vector3.zero;
				parachute.SetActive(value: true);
				parachuteAnim = parachute.GetComponent<Animator>();
			}
			CurrentState = State.Parachute;
		}

		/// <summary>
		/// Returns to knee or foot depending on the knee regeneration buff and destroys the
		/// consumable's spawned objects.
		/// </summary>
		internal void StopUsingConsumable()
		{
			if (HasKneeStateBuff)
			{
				CurrentState = State.Knee;
			}
			else
			{
				CurrentState = State.Foot;
			}
			if (consumableObject != null)
			{
				UnityEngine.Object.Destroy(consumableObject);
				consumableObject = null;
			}
			if (consumableEnemyDirectionLine != null)
			{
				UnityEngine.Object.Destroy(consumableEnemyDirectionLine);
				consumableEnemyDirectionLine = null;
			}
		}

		/// <summary>
		/// Advances the timed weapon states only on foot; NotReady never times out. A finished
		/// state moves on: reload refills, preparation becomes Ready, readiness decays to
		/// Disarmament, disarmament ends at NotReady, and the switch states swap weapons and then
		/// become Ready.
		/// </summary>
		private void UpdateWeaponState()
		{
			if (primaryWeapon.reloadAudioSource != null && primaryWeapon.reloadAudioSource.isPlaying && weaponState != WeaponState.Reload)
			{
				primaryWeapon.reloadAudioSource.Stop();
			}
			recoilController.Update();
			if (CurrentState != State.Foot)
			{
				return;
			}
			timeSinceWeaponStateStart += Time.deltaTime;
			float stateDuration;
			switch (CurWeaponState)
			{
			case WeaponState.NotReady:
				return;
			case WeaponState.Reload:
				stateDuration = attributes.GetCalculatedValue(AttributeType.WeaponReloadDuration);
				break;
			case WeaponState.Preparation:
				stateDuration = attributes.GetCalculatedValue(AttributeType.WeaponPreparationTime);
				break;
			case WeaponState.Disarmament:
				stateDuration = attributes.GetCalculatedValue(AttributeType.WeaponDisarmamentTime);
				break;
			case WeaponState.Ready:
				stateDuration = attributes.GetCalculatedValue(AttributeType.WeaponReadinessDelay);
				break;
			case WeaponState.SwitchDisarment:
				stateDuration = attributes.GetCalculatedValue(AttributeType.WeaponDisarmamentTime);
				break;
			case WeaponState.SwitchPreparation:
				stateDuration = attributes.GetCalculatedValue(AttributeType.WeaponPreparationTime);
				break;
			default:
				return;
			}
			weaponStateProgress = Mathf.Clamp01(timeSinceWeaponStateStart / stateDuration);
			if (weaponStateProgress == 1f)
			{
				switch (CurWeaponState)
				{
				case WeaponState.Reload:
					ApplyReload();
					break;
				case WeaponState.Preparation:
					CurWeaponState = WeaponState.Ready;
					break;
				case WeaponState.Disarmament:
					CurWeaponState = WeaponState.NotReady;
					break;
				case WeaponState.Ready:
					if (CurrentState != State.Finishing)
					{
						CurWeaponState = WeaponState.Disarmament;
					}
					break;
				case WeaponState.SwitchDisarment:
					ApplySwitch();
					break;
				case WeaponState.SwitchPreparation:
					CurWeaponState = WeaponState.Ready;
					break;
				}
			}
		}

		/// <summary>
		/// Refills the clip to WeaponAmmoInClip and spends one of the base item while more than one
		/// remains.
		/// </summary>
		private void ApplyReload()
		{
			int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			int baseItem = Client.MonoBehaviours.Settings.Instance.itemSettings.Items[weaponId].baseItem;
			currentShot = 0;
			Clips[baseItem] = (int)attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
			if (Inventory.ContainsKey(baseItem) && Inventory[baseItem] > 1)
			{
				Inventory[baseItem]--;
			}
			else
			{
				Debug.LogWarning("no clips in inventory");
			}
			CurWeaponState = WeaponState.Ready;
		}

		private void ApplySwitch()
		{
			SwitchLogic();
			CurWeaponState = WeaponState.SwitchPreparation;
		}

		/// <summary>
		/// Only the local avatar swaps equipment: the former secondary is equipped into the free
		/// position, the former primary goes to SecondaryWeapon, empty ones clear their slot, and
		/// attributes and loaded weapons are rebuilt.
		/// </summary>
		private void SwitchLogic()
		{
			if (!isLocalAvatar)
			{
				return;
			}
			character.isPrimaryOnLeft = !character.isPrimaryOnLeft;
			int primaryWeaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			int secondaryWeaponId = Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
			if (primaryWeaponId >= 0 || secondaryWeaponId >= 0)
			{
				if (secondaryWeaponId < 0)
				{
					Equipment.UnequipItem(EquipmentSlotType.PrimaryWeapon);
				}
				else
				{
					Equipment.EquipItem(secondaryWeaponId, EquipmentSlotType.None);
				}
				if (primaryWeaponId >= 0)
				{
					Equipment.EquipItem(primaryWeaponId, EquipmentSlotType.SecondaryWeapon);
				}
				else
				{
					Equipment.UnequipItem(EquipmentSlotType.SecondaryWeapon);
				}
				CalculateAttributes();
				ResetWeapon();
			}
		}

		/// <summary>
		/// A weapon at rest swaps at once; otherwise it first disarms through SwitchDisarment.
		/// </summary>
		private void StartSwitch()
		{
			if (CurWeaponState == WeaponState.NotReady)
			{
				ApplySwitch();
			}
			else
			{
				CurWeaponState = WeaponState.SwitchDisarment;
			}
		}

		/// <summary>
		/// Kneeling forces NotReady and finishing forces Ready; otherwise attack input readies the
		/// weapon, restarts the readiness delay while Ready, and reverses a disarmament midway.
		/// </summary>
		private void UpdateReadinessStatus()
		{
			switch (CurrentState)
			{
			case State.Knee:
				CurWeaponState = WeaponState.NotReady;
				break;
			case State.Finishing:
				CurWeaponState = WeaponState.Ready;
				break;
			default:
				if ((Buttons & (Buttons.Fire | Buttons.Melee)) == 0)
				{
					break;
				}
				switch (weaponState)
				{
				case WeaponState.NotReady:
					CurWeaponState = WeaponState.Preparation;
					break;
				case WeaponState.Disarmament:
				{
					CurWeaponState = WeaponState.Preparation;
					// The elapsed preparation mirrors the remaining disarmament. Example:
					// disarmament 70 percent done with preparation time 0.4 starts preparation at
					// 0.12 seconds, 30 percent ready.
					timeSinceWeaponStateStart = (1f - weaponStateProgress) * attributes.GetCalculatedValue(AttributeType.WeaponPreparationTime);
					break;
				}
				case WeaponState.Ready:
					timeSinceWeaponStateStart = 0f;
					break;
				}
				break;
			}
		}

		/// <summary>
		/// The same set of objects is covered by the transparent, opacity and opaque helpers: body,
		/// held primary and secondary, and any weapon on either back bag.
		/// </summary>
		private void MakeCharacterTransparent()
		{
			TransparencyManager.MakeTransparent(character.materials);
			TransparencyManager.MakeTransparent(primaryWeapon.materials);
			if (secondaryWeapon != null)
			{
				TransparencyManager.MakeTransparent(secondaryWeapon.materials);
			}
			Weapon weaponOnBack = character.WeaponOnBackLeft;
			if (weaponOnBack)
			{
				TransparencyManager.MakeTransparent(weaponOnBack.materials);
			}
			weaponOnBack = character.WeaponOnBackRight;
			if (weaponOnBack)
			{
				TransparencyManager.MakeTransparent(weaponOnBack.materials);
			}
		}

		private void SetCharacterOpacity(float opacity)
		{
			TransparencyManager.SetOpacity(character.materials, opacity);
			TransparencyManager.SetOpacity(primaryWeapon.materials, opacity);
			if (secondaryWeapon != null)
			{
				TransparencyManager.SetOpacity(secondaryWeapon.materials, opacity);
			}
			Weapon weaponOnBack = character.WeaponOnBackLeft;
			if (weaponOnBack)
			{
				TransparencyManager.SetOpacity(weaponOnBack.materials, opacity);
			}
			weaponOnBack = character.WeaponOnBackRight;
			if (weaponOnBack)
			{
				TransparencyManager.SetOpacity(weaponOnBack.materials, opacity);
			}
		}

		private void MakeCharacterOpaque()
		{
			TransparencyManager.MakeOpaque(character.materials);
			TransparencyManager.MakeOpaque(primaryWeapon.materials);
			if (secondaryWeapon != null)
			{
				TransparencyManager.MakeOpaque(secondaryWeapon.materials);
			}
			Weapon weaponOnBack = character.WeaponOnBackLeft;
			if (weaponOnBack)
			{
				TransparencyManager.MakeOpaque(weaponOnBack.materials);
			}
			weaponOnBack = character.WeaponOnBackRight;
			if (weaponOnBack)
			{
				TransparencyManager.MakeOpaque(weaponOnBack.materials);
			}
		}

		internal bool HasItem(int item)
		{
			if (Inventory.TryGetValue(item, out var count))
			{
				return count > 0;
			}
			return false;
		}

		/// <summary>
		/// Killer side of the finishing sequence: picks the finishing animation from the primary or
		/// melee weapon, or the universal one when the victim has no room, sends the nav agent
		/// toward the start pose, ignores collision with the victim and prepares the victim before
		/// entering Finishing.
		/// </summary>
		public void FinishingKiller(AvatarController opponent)
		{
			if (opponent == null || opponent.character == null)
			{
				Debug.LogError("Finishing opponent == null");
				return;
			}
			int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			if (weaponId < 0)
			{
				weaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
			}
			Client.Game.Items.WeaponItemData weaponItemData = Client.MonoBehaviours.Settings.Instance.itemSettings.GetItem(weaponId) as Client.Game.Items.WeaponItemData;
			if (weaponItemData == null)
			{
				Debug.LogError("Weapon = null, id: " + weaponId);
			}
			FinishingAnimWeapon finishingWeaponType = weaponItemData.finishingWeaponType;
			finishingStateInfo.inited = true;
			finishingStateInfo.isKiller = true;
			finishingStateInfo.isTargetPosition = false;
			finishingStateInfo.opponent = opponent;
			finishingStateInfo.weaponType = finishingWeaponType;
			finishingStateInfo.animStarted = false;
			// Both sides test the room around the victim, so killer and victim choose the same
			// animation.
			finishingStateInfo.universalAnim = !CheckHasPlaceForFinishing(opponent);
			Client.MonoBehaviours.Settings.FinishingAnimParams finishingAnimParams = ((!finishingStateInfo.universalAnim) ? Client.MonoBehaviours.Settings.Instance.finishingAnimParams.GetParams(CharacterType, finishingWeaponType) : Client.MonoBehaviours.Settings.Instance.finishingAnimParams.GetUniversalAnimParams());
			finishingAnimParams.GetStartPosition(character.transform, opponent.character.transform, out finishingStateInfo.targetPosition, out finishingStateInfo.targetRotation);
			finishingStateInfo.cameraAngle = finishingAnimParams.cameraAngle;
			finishingStateInfo.animLength = finishingAnimParams.animLength;
			navMeshAgent.enabled = true;
			// Acceleration of five times the speed means the agent reaches walking speed in about
			// a fifth of a second.
			navMeshAgent.speed = GetModifiedVelocityAttribute();
			navMeshAgent.acceleration = navMeshAgent.speed * 5f;
			navMeshAgent.SetDestination(finishingStateInfo.targetPosition);
			Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, ignore: true);
			opponent.PrepareFinishingVictim(this, finishingWeaponType);
			CurrentState = State.Finishing;
		}

		/// <summary>
		/// Victim side: already counted as in place, and its nav agent stops driving its position;
		/// collision for the agent follows the animation parameters.
		/// </summary>
		public void PrepareFinishingVictim(AvatarController killer, FinishingAnimWeapon weaponType)
		{
			bool hasPlace = CheckHasPlaceForFinishing(this);
			Client.MonoBehaviours.Settings.FinishingAnimParams finishingAnimParams = (hasPlace ? Client.MonoBehaviours.Settings.Instance.finishingAnimParams.GetParams(killer.CharacterType, weaponType) : Client.MonoBehaviours.Settings.Instance.finishingAnimParams.GetUniversalAnimParams());
			finishingStateInfo.inited = false;
			finishingStateInfo.isKiller = false;
			finishingStateInfo.isTargetPosition = true;
			finishingStateInfo.weaponType = weaponType;
			finishingStateInfo.animStarted = false;
			finishingStateInfo.opponent = killer;
			finishingStateInfo.universalAnim = !hasPlace;
			finishingStateInfo.animLength = finishingAnimParams.animLength;
			Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, ignore: true);
			navMeshAgent.enabled = finishingAnimParams.collisionEnabled;
			navMeshAgent.updatePosition = false;
			CurrentState = State.Finishing;
		}

		/// <summary>
		/// A change in the reported skill hit value adds a stack for every passive with the
		/// AbilityHit condition.
		/// </summary>
		internal void UpdateSkillHitData(int data)
		{
			if (data != skillHitData)
			{
				skillHitData = data;
				for (int i = 0; i < passiveSkills.Count; i++)
				{
					if (Client.MonoBehaviours.Settings.Instance.itemSettings.Items[passiveSkills[i]].data is PassiveSkill passiveSkill && passiveSkill.condition == PassiveSkill.Condition.AbilityHit)
					{
						AddLocalBuff(passiveSkill.localBuffType);
					}
				}
			}
		}

		internal bool HasKneeStateBuff
		{
			get
			{
				if (buffs[(int)BuffType.KneeStateRegen] != null)
				{
					return buffs[(int)BuffType.KneeStateRegen].isActive;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns -1 outside Finishing.
		/// </summary>
		internal int FinishingOpponentId
		{
			get
			{
				if (CurrentState != State.Finishing)
				{
					return -1;
				}
				return finishingStateInfo.opponent.id;
			}
		}

		/// <summary>
		/// Ends the sequence for this side only: restores movement state, weapon visibility,
		/// collision with the opponent, the killer's weapon and nav agent position control, then
		/// clears all finishing data.
		/// </summary>
		internal void CancelFinishing()
		{
			if (currentState != State.Finishing || character == null)
			{
				return;
			}
			animator.ApplyRootMotion = false;
			CurrentState = (HasKneeStateBuff ? State.Knee : State.Foot);
			WishDirection = character.transform.forward;
			CanFinishEnemy = null;
			WeaponVisible = true;
			if (finishingStateInfo.opponent != null && finishingStateInfo.opponent.characterController != null)
			{
				Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, ignore: false);
			}
			if (finishingStateInfo.isKiller)
			{
				LoadCurrentWeapon();
			}
			navMeshAgent.updatePosition = true;
			finishingStateInfo = default(FinishingStateInfo);
		}

		/// <summary>
		/// Room means no Default layer collider inside a flat box reaching 2 units in each
		/// horizontal direction, centered 0.3 units above the victim.
		/// </summary>
		private bool CheckHasPlaceForFinishing(AvatarController victim)
		{
			if (victim == null || victim.character == null)
			{
				return false;
			}
			int mask = LayerMask.GetMask("Default");
			Vector3 center = victim.character.transform.position + Vector3.up * 0.3f;
			Vector3 halfExtents = new Vector3(2f, 0f, 2f);
			Quaternion orientation = Quaternion.Euler(Vector3.zero);
			return !Physics.CheckBox(center, halfExtents, orientation, mask);
		}

		/// <summary>
		/// Loads the melee weapon in melee mode or with no primary, otherwise the primary, and
		/// returns the id loaded.
		/// </summary>
		private int LoadCurrentWeapon()
		{
			int primaryWeaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			int meleeWeaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
			if (IsMeleeHit || primaryWeaponId < 0)
			{
				LoadWeapon(meleeWeaponId);
				return meleeWeaponId;
			}
			LoadWeapon(primaryWeaponId);
			return primaryWeaponId;
		}
	}
}
