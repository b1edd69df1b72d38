/*
 * Turns touch, joystick, keyboard and mouse input into actions for the local avatar each frame:
 * movement, camera turning, auto-aim and firing, melee and finishing moves, rolling, aiming and
 * releasing consumables, and driving a vehicle. A per-frame Update call reads the avatar's state
 * and sends control to Move, AutoAim, Consumable or Vehicle. Those methods share the aim fields,
 * such as targetLocked, targetId, consumableTrajectory and alpha, from one frame to the next. The
 * constructor creates hidden previews (zone, rocket zone, limit circle and trajectory line) that
 * the consumable methods show and move while a consumable handler is held, then hide again when it
 * is released.
 */
using Client.Game.HUD;
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using BuffType = Client.Game.Buffs.BuffType;
using ConsumableEffect = Client.Game.Items.ConsumableEffect;
using ConsumableItemData = Client.Game.Items.ConsumableItemData;
using ConsumableTarget = Client.Game.Items.ConsumableTarget;
using EquipmentSlotType = Client.Game.Items.EquipmentSlotType;
using Vector3 = UnityEngine.Vector3;
using Client.Game;
using Client.Game.Attributes;
using System;
using System.Collections.Generic;
using Client.Game.Items;

namespace Client
{
	namespace Game
	{
		class InputManager
		{
			/// <summary>
			/// Avatar ids and vehicle ids share targetId: an avatar keeps its own id, and a vehicle
			/// is stored as its id plus this offset. For example, vehicle 3 becomes 10000003, and
			/// Update subtracts the offset again to find it.
			/// </summary>
			const int VehicleTargetIdOffset = 10000000;

			readonly GameManager gameManager;
			readonly Joystick moveJoystick;
			readonly SteerJoystick steerJoystick;
			readonly Consumables consumables;
			readonly ExtendedButton brakeButton;
			readonly ExtendedButton throttleButton;
			readonly Transform cameraTransform;
			private readonly int aimVehicleLayerMask;

			/// <summary>
			/// Written at the end of every Update that gets past the respawn check; nothing shown
			/// here reads it.
			/// </summary>
			bool moveJoystickPressedLastFrame;
			/// <summary>
			/// Seconds since AutoAim last found a target. AutoAim resets it to 0 and Update adds
			/// deltaTime to it, so SoftLockEnabled stays true for a while after the target is lost.
			/// </summary>
			float softLockTime;
			Vector3 forward;
			Vector3 right;
			Vector3 bestAimDirection;

			Vector3 inputDirection;
			bool input;
			/// <summary>
			/// Set by AutoAim when an avatar or vehicle lies within weapon range and aim angle.
			/// Update clears it whenever the avatar isn't on foot holding the Shoot weapon.
			/// </summary>
			bool targetLocked;
			readonly GameObject vehicleButtonObject;
			CanvasGroup sprintButtonGroup;
			bool isSprintToggled;

			/// <summary>
			/// True only when AutoAim has a lock and the right half of the screen is being pressed,
			/// and Roll is not held.
			/// </summary>
			bool rightPadPressed;
			Vector3 targetDirection;
			/// <summary>
			/// Opacity of the consumable previews, from 0 to 1. UpdateAlpha fades it in or out, and
			/// ResetConsumableAim sets it back to 0.
			/// </summary>
			float alpha;
			/// <summary>
			/// Set once a consumable preview has been aimed. Later frames then keep the stored
			/// direction instead of choosing a new default or auto-aim target.
			/// </summary>
			bool consumableAimed;
			/// <summary>
			/// Blend weight from 0 to 1 that AimStraight uses to pull a dash or roll direction
			/// toward the best target.
			/// </summary>
			float lockWeight;

			/// <summary>
			/// True while the time since the last lock is below the avatar's SoftLockDuration
			/// attribute, unless the avatar is in the Knee state. Update copies this value into the
			/// avatar's TargetLocked.
			/// </summary>
			bool SoftLockEnabled
			{
				get
				{
					var avatar = gameManager.AvatarManager.LocalAvatar;
					if (avatar == null)
					{
						return false;
					}

					return avatar.CurrentState != AvatarController.State.Knee && softLockTime < avatar.attributes.GetCalculatedValue(AttributeType.SoftLockDuration);
				}
			}

			readonly Transform zone;
			readonly Material zoneMaterial;
			readonly LineRenderer trajectory;
			readonly List<Vector3> points;
			readonly Transform limitCircle;
			readonly Material circleMaterial;

			readonly Transform rocketZone;
			readonly Material rocketZoneMaterial;
			/// <summary>
			/// Path of the consumable being aimed. Its direction starts as forward so it is never a
			/// zero vector before the first aim.
			/// </summary>
			GrenadeManager.Trajectory consumableTrajectory;
			/// <summary>
			/// Throw distance that builds up while a projectile consumable is dragged, held between
			/// 0.1 and the item's ReachDistance.
			/// </summary>
			float initialConsumableDistance;
			/// <summary>
			/// When set, the next CalculateParabolicTrajectory call copies its distance into
			/// initialConsumableDistance and then clears the flag.
			/// </summary>
			internal bool setInitialConsumableDistanceFlag;

			/// <summary>
			/// These three flags let outside code turn off attack input, movement velocity from
			/// input, and camera turning.
			/// </summary>
			internal bool disableAttack;
			internal bool disableVelocityByInput;
			internal bool disableCameraRotate;

			/// <summary>
			/// Inverted mask: it hits every layer except the vehicle, player, item, shield,
			/// bounding and Ignore Raycast layers. Trajectory and aim casts therefore stop only on
			/// world geometry.
			/// </summary>
			readonly int trajectoryLayerMask;

			internal InputManager(GameManager gameManager)
			{
				this.gameManager = gameManager;

				this.trajectoryLayerMask = ~LayerMask.GetMask
				(
					"Vehicle", "VehicleBody", "Ignore Raycast", "Bounding", "Shield", "Item", "Player"
				);

				consumableTrajectory.direction = Vector3.forward;

				// Layers for the vehicle visibility ray in BestTarget. A hit counts only when the
				// first thing struck belongs to the candidate vehicle.
				this.aimVehicleLayerMask = LayerMask.GetMask
				(
					"Default", "VehicleBody"
				);

				moveJoystick = gameManager.HUD.moveJoystick;
				steerJoystick = gameManager.HUD.steerJoystick;
				brakeButton = gameManager.HUD.brakeButton;
				throttleButton = gameManager.HUD.throttleButton;
				// Looks up the sprint toggle and vehicle button by child path under the HUD
				// canvas. If the path is missing, the constructor fails.
				sprintButtonGroup = gameManager.HUD.canvas.transform.Find("Buttons/SprintToggle").GetComponent<CanvasGroup>();
				sprintButtonGroup.gameObject.SetActive(false);

				vehicleButtonObject = gameManager.HUD.canvas.transform.Find("VehicleButton").gameObject;
				vehicleButtonObject.GetComponent<Button>().onClick.AddListener(VehicleButtonPressed);

				cameraTransform = Camera.main.transform;

				consumables = gameManager.HUD.consumables;

				// Each preview prefab is loaded and instantiated once, then hidden. Consumable
				// shows and moves these same instances on every frame it aims.
				var zonePrefab = Resources.Load<Transform>("Prefabs/Zone");
				zone = UnityEngine.Object.Instantiate(zonePrefab);
				zone.gameObject.SetActive(false);

				var rocketZonePrefab = Resources.Load<Transform>("Prefabs/RocketZone");
				rocketZone = UnityEngine.Object.Instantiate(rocketZonePrefab);
				rocketZone.gameObject.SetActive(false);
				
				var limitCirclePrefab = Resources.Load<Transform>("Prefabs/Circle");
				limitCircle = UnityEngine.Object.Instantiate(limitCirclePrefab);
				limitCircle.gameObject.SetActive(false);
				
				zoneMaterial = zone.GetComponent<MeshRenderer>().material;
				circleMaterial = limitCircle.Find("model").GetComponent<MeshRenderer>().material;
				rocketZoneMaterial = rocketZone.Find("model").GetComponent<MeshRenderer>().material;
				
				var trajectoryPrefab = Resources.Load<LineRenderer>("Prefabs/Trajectory");
				trajectory = UnityEngine.Object.Instantiate(trajectoryPrefab);
				trajectory.gameObject.SetActive(false);

				points = new List<Vector3>();
			}
			/// <summary>
			/// Reads the lock and pad state left by the last AutoAim call.
			/// </summary>
			bool IsShootEnabled()
			{
				return targetLocked && rightPadPressed;
			}

			/// <summary>
			/// Counts seconds since the last shot. Once it passes 5, lastTargetId is forgotten.
			/// </summary>
			float targetTimer;
			public int targetId = -1;
			int lastTargetId = -1;

			/// <summary>
			/// Runs once per frame and does nothing when there is no local avatar. While
			/// respawning, it only hides the vehicle button and returns, so camera rotation and the
			/// softLockTime count are skipped for that frame.
			/// </summary>
			internal void Update()
			{
				var avatar = gameManager.AvatarManager.LocalAvatar;
				if (avatar == null)
				{
					return;
				}

				targetTimer += Time.deltaTime;
				if (targetTimer > 5)
				{
					lastTargetId = -1;
					targetTimer = 0;
				}

				// Worked out before AutoAim runs this frame, so IsShootEnabled here uses the lock
				// and pad state from the previous frame. The shoot joystick alone is also enough
				// to fire, as long as no settings panel or dialog is open and attack isn't
				// disabled.
				bool fire = !gameManager.HUD.settings.IsActive && !disableAttack && !gameManager.HUD.DialogIsVisible && (IsShootEnabled() || gameManager.HUD.shootJoystick.Pressed);
				if (targetLocked && rightPadPressed)
				{
					if (avatar.CurWeaponState == AvatarController.WeaponState.Preparation)
					{
						gameManager.HUD.shotProgressImage.enabled = true;
						gameManager.HUD.shotProgressImage.fillAmount = avatar.WeaponStateProgress;

						Vector3 worldTarget;
						// Decodes targetId: values below the offset are avatar ids, and larger
						// values are vehicle ids plus the offset. The ring is raised 1.3 units
						// above an avatar's center and 1.6 above a vehicle's.
						if (targetId < VehicleTargetIdOffset)
						{
							worldTarget = gameManager.AvatarManager.GetAvatar(targetId).character.center.transform.position + new Vector3(0, 1.3f, 0);
						}
						else
						{
							worldTarget = gameManager.VehicleManager.GetVehicle(targetId - VehicleTargetIdOffset).center.transform.position + new Vector3(0, 1.6f, 0);
						}

						// Divides the screen point by the canvas scale factor to get canvas units,
						// so the progress ring's anchored position lines up on scaled canvases.
						Vector3 screenPosition = Camera.main.WorldToScreenPoint(worldTarget) / gameManager.HUD.canvas.scaleFactor;
						gameManager.HUD.shotProgressImageRectTransform.anchoredPosition = new Vector2(screenPosition.x, screenPosition.y);
					}
					else
					{
						gameManager.HUD.shotProgressImage.enabled = false;
					}
				}
				else
				{
					gameManager.HUD.shotProgressImage.enabled = false;
				}

				// Editor-only debug key. It teleports the local avatar onto other human avatars
				// with ids of 99 or less; since the loop overwrites the position each time, the
				// last match in the list wins.
				if (Application.isEditor && Input.GetKey(KeyCode.T))
				{
					foreach (var avatarController in gameManager.AvatarManager.avatars)
					{
						if (avatarController.isLocalAvatar || avatarController.IsBot || avatarController.id > 99)
						{
							continue;
						}

						avatar.character.transform.position = avatarController.character.transform.position;
					}
				}
				if (Application.isEditor && Input.GetKeyDown(KeyCode.Y))
				{
					avatar.character.transform.position = GameObject.Find("CoverPoint").transform.position;
				}
				
				// A lock is only meaningful on foot with the Shoot weapon, so any other weapon
				// type or state drops it.
				if (avatar.CurWeaponType != AvatarController.WeaponType.Shoot || avatar.CurrentState != AvatarController.State.Foot)
				{
					targetLocked = false;
				}

				if (avatar.CurrentState == AvatarController.State.Respawning)
				{
					vehicleButtonObject.SetActive(false);

					return;
				}

				// Pressing the sprint toggle flips sprint and passes it to the move joystick.
				// Turning sprint off also resets the joystick, and the button is drawn at half
				// opacity while sprint is off.
				if (CrossPlatformInputManager.GetButtonDown("SprintToggle"))
				{
					isSprintToggled = !isSprintToggled;
					moveJoystick.isToggled = isSprintToggled;

					if (isSprintToggled == false)
						moveJoystick.Reset(false);
				}
				sprintButtonGroup.alpha = isSprintToggled ? 1 : 0.5f;


				right = cameraTransform.right;
				// Turns the camera's right vector 90 degrees in the ground plane to get a flat
				// forward, so camera pitch doesn't tilt movement. For example, right (1,0,0) gives
				// forward (0,0,1).
				forward = new Vector3(-right.z, 0, right.x);

				switch (gameManager.AvatarManager.LocalAvatar.CurrentState)
				{
					case AvatarController.State.Foot:
						Move();

						switch (gameManager.AvatarManager.LocalAvatar.CurWeaponType)
						{
							case AvatarController.WeaponType.Shoot:
								// Cleared first so that only this frame's AutoAim can set it
								// again.
								rightPadPressed = false;
								AutoAim();

								AvatarController enemy;
								// enemy is a close avatar that is kneeling or has a knee buff and
								// can be finished off. nearEnemy means some avatar is within knife
								// range and angle.
								var nearEnemy = IsEnemyNear(out enemy);
								avatar.CanFinishEnemy = enemy;

								// A finishable enemy together with a press on the right pad or the
								// shoot joystick always chooses melee over firing.
								if (enemy != null && (RightPadPressed || gameManager.HUD.shootJoystick.Pressed))
								{
									avatar.Buttons |= Buttons.Melee;
								}
								else if (fire)
								{
									targetTimer = 0;
									lastTargetId = targetId;
									avatar.Buttons |= Buttons.Fire;

									// Firing also adds Melee when an enemy is within knife reach,
									// when a finishable enemy exists, or when the primary weapon
									// slot is empty (PeekItem below 0) and the shoot joystick is
									// held.
									if (nearEnemy || (gameManager.AvatarManager.LocalAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) < 0 && gameManager.HUD.shootJoystick.Pressed) || enemy != null)
										avatar.Buttons |= Buttons.Melee;
									else
										avatar.Buttons &= ~Buttons.Melee;
								}
								else
								{
									avatar.Buttons &= ~Buttons.Fire;
									avatar.Buttons &= ~Buttons.Melee;
								}

								gameManager.AvatarManager.LocalAvatar.TargetLocked = SoftLockEnabled;
								break;
							case AvatarController.WeaponType.Consumable:
								Consumable();
								break;
						}

						// The enter-vehicle button is shown only when a vehicle lies within 3.5
						// units.
						var nearestVehicle = gameManager.VehicleManager.GetNearestVehicleInRange(avatar.character.transform.position, 3.5f);
						vehicleButtonObject.SetActive(nearestVehicle != null);

						break;
					case AvatarController.State.InVehicle:
						Vehicle();
						vehicleButtonObject.SetActive(true);
						break;
					case AvatarController.State.UsingConsumable:
						vehicleButtonObject.SetActive(false);

						// The avatar is held still while the consumable is in use. Interruptible
						// items are stopped as soon as the move joystick is touched.
						gameManager.AvatarManager.LocalAvatar.CalculateVelocityByInput(Vector3.zero);

						var consumableData = (ConsumableItemData) Settings.Instance.itemSettings.Items[gameManager.AvatarManager.LocalAvatar.chosenConsumable].data;

						if (consumableData.Interruptible && moveJoystick.Pressed)
						{
							gameManager.AvatarManager.LocalAvatar.StopUsingConsumable();
						}

						break;
					// While stunned, only Shield or Berserk consumables keep running the
					// aim-and-release flow. Other consumables stay frozen.
					case AvatarController.State.Stunned:
						if (gameManager.AvatarManager.LocalAvatar.CurWeaponType == AvatarController.WeaponType.Consumable)
						{
							var consumableItemData = (ConsumableItemData) Settings.Instance.itemSettings.Items[gameManager.AvatarManager.LocalAvatar.chosenConsumable].data;
							if (consumableItemData.buff == BuffType.Shield || consumableItemData.buff == BuffType.Berserk)
							{
								Consumable();
							}
						}

						break;
					// Gush allows movement and aiming, but the Fire button is always cleared.
					case AvatarController.State.Gush:
						Move();

						AutoAim();
						avatar.Buttons &= ~Buttons.Fire;
						break;
					// In the Knee state the avatar moves and faces its movement direction. Any
					// consumable aim in progress is ended by sending a pointer-up to the handler
					// and hiding every preview.
					case AvatarController.State.Knee:
						var localAvatar = gameManager.AvatarManager.LocalAvatar;
						if (localAvatar == null)
						{
							return;
						}

						Move();
						localAvatar.WishDirection = targetDirection;

						if (consumableAimed)
						{
							var pointerEventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
							consumables.CurrentHandler.OnPointerUp(pointerEventData);

							ResetConsumableAim();
							zone.gameObject.SetActive(false);
							trajectory.gameObject.SetActive(false);
							limitCircle.gameObject.SetActive(false);
						}

						break;
				}

				// Roll is available only on foot. Its consumable is used, launched and timed right
				// away, with no aiming step.
				if (CrossPlatformInputManager.GetButtonDown("Roll") || Input.GetKeyDown(KeyCode.Space))
				{
					if (avatar.CurrentState == AvatarController.State.Foot)
					{
						var consumableData = Settings.Instance.itemSettings.Items[gameManager.ItemManager.RollItemId].data as ConsumableItemData;

						var senderPosition = gameManager.AvatarManager.LocalAvatar.character.center.transform.position;
						var localTargetDirection = targetDirection;
						// If there is almost no movement input (length below 0.1), the roll falls
						// back to the direction the avatar already wants to face.
						if (localTargetDirection.magnitude < 0.1f)
						{
							localTargetDirection = avatar.WishDirection;
						}

						localTargetDirection.Normalize();

						var range = consumableData.ReachDistance;

						ItemModifier modifier;
						// An item modifier adds its range on top of the base reach. For example, a
						// reach of 5 with a modifier range of 2 gives 7.
						if (gameManager.AvatarManager.LocalAvatar.GetItemModifier(gameManager.ItemManager.RollItemId, out modifier))
							range = consumableData.ReachDistance + modifier.range;

						// Casts a sphere of radius 0.3 from 0.7 units above the center against
						// layer 0 (Default). The roll is shortened to stop at the first obstacle.
						if (Physics.SphereCast(senderPosition + new Vector3(0, 0.7f, 0), 0.3f, localTargetDirection, out RaycastHit hit, range, 1 << 0))
						{
							range = hit.distance;
						}

						// A roll is a flat path: with a and b both zero, the launch adds no height
						// along its distance.
						var rollTrajectory = new GrenadeManager.Trajectory
						{
							startPosition = gameManager.AvatarManager.LocalAvatar.character.transform.position,
							direction = localTargetDirection,
							distance = range,
							a = 0,
							b = 0
						};

						gameManager.consumablesManger.UseConsumable(avatar, gameManager.ItemManager.RollItemId);
						gameManager.grenadeManager.Launch(rollTrajectory, gameManager.ItemManager.RollItemId, avatar.id);

						// The avatar stays in the consumable-use state until the current game time
						// plus the item's duration. Afterwards the weapon goes back to Shoot.
						avatar.UseConsumable(gameManager.GameTime + consumableData.Time);
						avatar.WishDirection = localTargetDirection;

						avatar.CurWeaponType = AvatarController.WeaponType.Shoot;
					}
				}

				RotateCamera();

				softLockTime += Time.deltaTime;
				moveJoystickPressedLastFrame = moveJoystick.Pressed;
			}



			/// <summary>
			/// Turns the camera from a single horizontal value. In order of priority, it takes the
			/// drag of a held consumable handler, then the drag of the shoot joystick, then the
			/// Horizontal input axis.
			/// </summary>
			void RotateCamera()
			{
				if (gameManager.HUD.DialogIsVisible || disableCameraRotate)
					return;

				if (consumables.CurrentHandler != null && consumables.CurrentHandler.Pressed)
				{
					gameManager.CameraController.RotateCamera(consumables.CurrentHandler.DirectionDelta.x);
				}
				else if (gameManager.HUD.shootJoystick.Pressed)
				{
					gameManager.CameraController.RotateCamera(gameManager.HUD.shootJoystick.DirectionDelta.x);
				}
				else
				{
					var mouseAxis = CrossPlatformInputManager.GetAxis("Horizontal");

					gameManager.CameraController.RotateCamera(mouseAxis);
				}
			}

			/// <summary>
			/// Adds keyboard axes to the move joystick and maps the result onto the flat camera
			/// axes. It passes the direction to the avatar's velocity, or passes zero while a
			/// dialog is open or input velocity is disabled.
			/// </summary>
			void Move()
			{
				moveJoystick.isToggled = isSprintToggled;
				float horizontal = Input.GetAxis("Horizontal") + moveJoystick.Horizontal;
				float vertical = Input.GetAxis("Vertical") + moveJoystick.Vertical;

				targetDirection = horizontal * right + vertical * forward;

				// Holding E adds one unit of camera-right to the direction.
				if (Input.GetKey(KeyCode.E))
				{
					targetDirection += right;
				}

				// When the joystick is in use, the direction is divided by its Magnitude. With
				// keyboard input only it is normalized, so W plus D gives length 1 instead of
				// about 1.41.
				if (moveJoystick.Magnitude > 0)
				{
					targetDirection /= moveJoystick.Magnitude;
				}
				else if (horizontal != 0 || vertical != 0)
				{
					targetDirection.Normalize();
				}

				bool inputBlocked = gameManager.HUD.DialogIsVisible || disableVelocityByInput;
				gameManager.AvatarManager.LocalAvatar.CalculateVelocityByInput(inputBlocked ? Vector3.zero : targetDirection);
			}

			/// <summary>
			/// Returns true at the first living, visible avatar within knife distance and within
			/// knife angle of the camera. kneeStateEnemy is filled separately, with no angle check,
			/// but only for avatars looked at before that early return.
			/// </summary>
			bool IsEnemyNear(out AvatarController kneeStateEnemy)
			{
				var cameraDirection = gameManager.CameraController.DirectionHorizontal;
				cameraDirection.y = 0;
				cameraDirection.Normalize();

				// Squaring the limit lets distances be compared as squares without a square root.
				// For example, a knife distance of 2 becomes a limit of 4.
				var maxDistance = Settings.Instance.playerSettings.maxKnifeDistance * Settings.Instance.playerSettings.maxKnifeDistance;
				var localAvatarPosition = gameManager.AvatarManager.LocalAvatar.character.transform.position;

				kneeStateEnemy = null;

				foreach (var avatar in gameManager.AvatarManager.avatars)
				{
					if (!avatar.isLocalAvatar && avatar.Health > 0 && avatar.CurrentState != AvatarController.State.Respawning && avatar.Visible && avatar.VisibleOnMap)
					{
						var direction = avatar.character.transform.position - localAvatarPosition;
						direction.y = 0;
						direction.Normalize();

						var isClose = avatar.character.transform.position.SqrDistance(localAvatarPosition) <= maxDistance;
						// Avatars already in the Finishing state are never offered as finishable.
						if (isClose && (avatar.CurrentState == AvatarController.State.Knee || avatar.HasKneeStateBuff) && avatar.CurrentState != AvatarController.State.Finishing)
						{
							kneeStateEnemy = avatar;
						}

						if (Vector3.Angle(cameraDirection, direction) > Settings.Instance.playerSettings.maxKnifeAngle)
						{
							continue;
						}

						if (isClose)
						{
							return true;
						}
					}
				}

				return false;
			}

			/// <summary>
			/// Picks the target closest in angle to the camera direction, looking at avatars first
			/// and vehicles only when no avatar qualifies. It turns the avatar toward that target,
			/// moves the HUD reticle, and samples the right pad. With no target, the avatar faces
			/// along the camera and aims 5 units ahead.
			/// </summary>
			void AutoAim()
			{
				var localAvatarLookDirection = gameManager.AvatarManager.LocalAvatar.LookDirection;
				localAvatarLookDirection.y = 0;
				localAvatarLookDirection.Normalize();

				var cameraDirection = gameManager.CameraController.DirectionHorizontal;
				cameraDirection.y = 0;
				cameraDirection.Normalize();

				// Starts at the largest allowed angle and shrinks to each accepted candidate's
				// angle. Each later acceptance is a strictly better match, so the values written
				// last belong to the smallest angle.
				var bestAngle = Settings.Instance.playerSettings.maxAimAngle;

				targetLocked = false;
				foreach (var avatar in gameManager.AvatarManager.avatars)
				{
					// Avatars that are dead, hidden, in a vehicle or kneeling can't be auto-aimed.
					if (avatar == gameManager.AvatarManager.LocalAvatar || avatar.Health <= 0 || !avatar.Visible || avatar.CurrentState == AvatarController.State.InVehicle || avatar.CurrentState == AvatarController.State.Knee)
						continue;
					var direction = avatar.character.transform.position - gameManager.AvatarManager.LocalAvatar.character.transform.position;
					direction.y = 0;

					// Range is measured in the ground plane, since y was zeroed, against the
					// WeaponRange attribute.
					if (direction.magnitude > gameManager.AvatarManager.LocalAvatar.attributes.GetCalculatedValue(AttributeType.WeaponRange))
						continue;

					direction.Normalize();

					var angle = Vector3.Angle(cameraDirection, direction);

					if (angle > bestAngle)
						continue;

					bestAngle = angle;

					targetLocked = true;

					bestAimDirection = direction;
					softLockTime = 0;
					gameManager.AvatarManager.LocalAvatar.WishDirection = bestAimDirection;
					gameManager.AvatarManager.LocalAvatar.TurnSpeed = Settings.Instance.playerSettings.autoAimSpeed;
					gameManager.AvatarManager.LocalAvatar.TargetPosition = avatar.character.center.position;
					targetId = avatar.id;
				}

				// Vehicles are considered only if no avatar was locked, and only while someone is
				// driving them.
				if (targetLocked == false)
				{
					foreach (var vehicle in gameManager.VehicleManager.vehicles.Values)
					{
						if (vehicle.Destroyed || vehicle.DriverId == 0)
							continue;

						var direction = vehicle.center.transform.position - gameManager.AvatarManager.LocalAvatar.character.transform.position;
						direction.y = 0;

						if (direction.magnitude > gameManager.AvatarManager.LocalAvatar.attributes.GetCalculatedValue(AttributeType.WeaponRange))
							continue;

						direction.Normalize();

						var angle = Vector3.Angle(cameraDirection, direction);

						if (angle > bestAngle)
							continue;

						bestAngle = angle;

						targetLocked = true;

						bestAimDirection = direction;
						softLockTime = 0;
						gameManager.AvatarManager.LocalAvatar.WishDirection = bestAimDirection;
						gameManager.AvatarManager.LocalAvatar.TurnSpeed = Settings.Instance.playerSettings.autoAimSpeed;
						gameManager.AvatarManager.LocalAvatar.TargetPosition = vehicle.center.transform.position;
						// Vehicle locks are stored with the offset so Update can tell them apart
						// from avatar ids.
						targetId = vehicle.Id + VehicleTargetIdOffset;
					}
				}

				if (targetLocked)
				{
					var targetPosition = gameManager.CameraController.camera.WorldToScreenPoint(gameManager.AvatarManager.LocalAvatar.TargetPosition);
					gameManager.HUD.UpdateAimSettings(targetPosition, IsShootEnabled());
					rightPadPressed = false;
					// The right pad counts as pressed only while Roll is not held, so starting a
					// roll doesn't also fire.
					rightPadPressed = RightPadPressed;
					rightPadPressed &= !CrossPlatformInputManager.GetButton("Roll");
				}
				else
				{
					gameManager.HUD.UpdateAimSettings(new Vector3(), false);
					gameManager.AvatarManager.LocalAvatar.Buttons &= ~Buttons.Fire;

					// The finishing camera mode keeps control of facing, so the avatar's wish
					// direction is left alone.
					if (gameManager.CameraController.CameraMode != CameraController.Mode.AvatarFinishing)
					{
						gameManager.AvatarManager.LocalAvatar.WishDirection = gameManager.CameraController.DirectionHorizontal;
					}

					gameManager.AvatarManager.LocalAvatar.TargetPosition = gameManager.CameraController.DirectionHorizontal * 5 + gameManager.AvatarManager.LocalAvatar.character.center.transform.position;
				}
			}

			/// <summary>
			/// Runs the aim-and-release cycle for the chosen consumable. While the handler is held
			/// it updates the previews. When the handler is released without a cancel it fires the
			/// item, and any release clears the aim and switches back to the Shoot weapon. Firing
			/// is checked before the reset because the reset clears the cancel flag.
			/// </summary>
			void Consumable()
			{
				var consumableItem = (ConsumableItemData) Settings.Instance.itemSettings.Items[gameManager.AvatarManager.LocalAvatar.chosenConsumable].data;

				var consumableTarget = consumableItem.target;
				switch (consumableTarget)
				{
					case ConsumableTarget.None:
						break;
					case ConsumableTarget.Self:
						switch (consumableItem.effect)
						{
							case ConsumableEffect.Damage:
								// A self-centered damage zone is drawn at twice the effect radius,
								// since the scale is a diameter, and follows the avatar.
								zone.gameObject.SetActive(true);

								var consumableRadius = consumableItem.EffectRadius * 2;
								zone.localScale = new Vector3(consumableRadius, consumableRadius, consumableRadius);
								zone.localPosition = gameManager.AvatarManager.LocalAvatar.character.transform.localPosition;

								UpdateAlpha();

								zoneMaterial.SetColor("_TintColor", new Color(alpha, 0, 0));

								if (consumables.CurrentHandler.Pressed == false && consumables.canceled == false)
								{
									gameManager.consumablesManger.UseChosenConsumable(gameManager.AvatarManager.LocalAvatar);
								}

								if (consumables.CurrentHandler.Pressed == false)
								{
									ResetConsumableAim();

									zone.gameObject.SetActive(false);
									limitCircle.gameObject.SetActive(false);

									gameManager.AvatarManager.LocalAvatar.CurWeaponType = AvatarController.WeaponType.Shoot;
								}

								break;
							case ConsumableEffect.Healing:
							case ConsumableEffect.Gush:
								// Healing and Gush go through Consume rather than
								// UseChosenConsumable, and they draw no preview.
								if (consumables.CurrentHandler.Pressed == false && consumables.canceled == false)
								{
									gameManager.consumablesManger.Consume(gameManager.AvatarManager.LocalAvatar);
								}

								if (consumables.CurrentHandler.Pressed == false)
								{
									zone.gameObject.SetActive(false);
									limitCircle.gameObject.SetActive(false);

									gameManager.AvatarManager.LocalAvatar.CurWeaponType = AvatarController.WeaponType.Shoot;
								}

								break;
						}

						break;
					// Point targets show a landing zone inside a reach circle. Projectiles follow
					// a parabolic path, while other items are placed at a point along the ground.
					case ConsumableTarget.Point:

						zone.gameObject.SetActive(true);
						limitCircle.gameObject.SetActive(true);

						// Projectiles show the blast diameter, twice the effect radius. Other
						// items show a marker of size 1.
						float size = consumableItem.Projectile ? consumableItem.EffectRadius * 2 : 1;
						zone.localScale = new Vector3(size, size, size);

						limitCircle.localScale = new Vector3(consumableItem.ReachDistance, 0, consumableItem.ReachDistance);

						if (consumableItem.Projectile)
						{
							trajectory.gameObject.SetActive(true);
							if (consumables.CurrentHandler.Magnitude > 0)
							{
								trajectory.enabled = true;

								var direction = gameManager.CameraController.DirectionHorizontal;
								// Vertical drag changes the throw distance, 1 unit for every 50 of
								// delta. For example, a drag of +100 adds 2, and the result is
								// clamped between 0.1 and ReachDistance.
								initialConsumableDistance += consumables.CurrentHandler.DirectionDelta.y / 50;

								initialConsumableDistance = Mathf.Clamp(initialConsumableDistance, 0.1f, consumableItem.ReachDistance);

								direction *= initialConsumableDistance;
								direction.Normalize();
								gameManager.AvatarManager.LocalAvatar.WishDirection = direction;

								CalculateParabolicTrajectory(direction, initialConsumableDistance);
							}
							else if (consumableAimed)
							{
								CalculateParabolicTrajectory(consumableTrajectory.direction, consumableTrajectory.distance);
							}
							else
							{
								// On the first frame without a drag, the throw aims at the best
								// visible target, at its flat distance, or else straight ahead at
								// full reach.
								if (BestTarget(
									gameManager.AvatarManager.LocalAvatar.character.center.position,
									gameManager.AvatarManager.LocalAvatarId,
									out Vector3 autoAimDirection,
									out _
								))
								{
									autoAimDirection.y = 0;
									var magnitude = autoAimDirection.magnitude;

									CalculateParabolicTrajectory(autoAimDirection / magnitude, magnitude);
								}
								else
								{
									CalculateParabolicTrajectory(gameManager.AvatarManager.LocalAvatar.character.transform.forward, consumableItem.ReachDistance);
								}
							}

							// The points list is filled by CalculateParabolicTrajectory and copied
							// into the line renderer.
							var trajectoryPoints = points.ToArray();
							trajectory.positionCount = trajectoryPoints.Length;
							trajectory.SetPositions(trajectoryPoints);
						}
						else
						{
							// The sign of the handler's vertical input picks forward or backward
							// along the camera direction.
							if (consumables.CurrentHandler.Magnitude > 0)
							{
								var direction = gameManager.CameraController.DirectionHorizontal;
								direction *= consumables.CurrentHandler.Direction.y;
								direction.Normalize();
								consumableTrajectory.direction = direction;
							}
							else if (consumableAimed == false)
							{
								var direction = gameManager.CameraController.DirectionHorizontal;
								direction.Normalize();
								consumableTrajectory.direction = direction;
							}

							var startPosition = gameManager.AvatarManager.LocalAvatar.character.transform.position;
							limitCircle.localPosition = startPosition;

							// The end point is one unit along the stored direction. If a wall lies
							// in between, it moves back to where the line hits that wall.
							var endPosition = startPosition + consumableTrajectory.direction;
							if (Physics.Linecast(startPosition, endPosition, out RaycastHit hit, trajectoryLayerMask))
							{
								endPosition = hit.point;
							}

							zone.localPosition = endPosition;
						}

						// Lifts the zone 0.1 units off the ground, presumably to avoid drawing
						// into the surface it rests on.
						zone.localPosition += Vector3.up * 0.1f;

						consumableAimed = true;
						UpdateAlpha();

						zoneMaterial.SetColor("_TintColor", new Color(alpha, 0, 0));
						trajectory.startColor = new Color(1, 0, 0, alpha);
						trajectory.endColor = new Color(1, 0, 0, alpha);

						// Released without a cancel: the avatar turns toward the path, then either
						// a projectile is launched or the item is placed at the zone position, and
						// the item is then used.
						if (consumables.CurrentHandler.Pressed == false && consumables.canceled == false)
						{
							gameManager.AvatarManager.LocalAvatar.WishDirection = consumableTrajectory.direction.normalized;
							if (consumableItem.Projectile)
							{
								gameManager.grenadeManager.Launch(consumableTrajectory, gameManager.AvatarManager.LocalAvatar.chosenConsumable, gameManager.LocalClientId);
							}
							else
							{
								gameManager.consumablesManger.SetConsumable(gameManager.AvatarManager.LocalAvatar, zone.localPosition);
							}

							gameManager.consumablesManger.UseChosenConsumable(gameManager.AvatarManager.LocalAvatar);
						}

						if (consumables.CurrentHandler.Pressed == false)
						{
							ResetConsumableAim();

							zone.gameObject.SetActive(false);
							trajectory.gameObject.SetActive(false);
							limitCircle.gameObject.SetActive(false);

							gameManager.AvatarManager.LocalAvatar.CurWeaponType = AvatarController.WeaponType.Shoot;
						}

						break;
					// Direction targets (rockets, dashes, rolls) aim in a straight line from
					// AimStraight. The path is flattened to the ground plane before the rocket
					// zone is rotated to face along it.
					case ConsumableTarget.Direction:
						AimStraight();

						var dir = consumableTrajectory.direction;
						dir.y = 0;
						consumableTrajectory.direction = dir;
						rocketZone.gameObject.SetActive(true);
						rocketZone.localPosition = gameManager.AvatarManager.LocalAvatar.character.transform.position;
						rocketZone.localRotation = Quaternion.LookRotation(consumableTrajectory.direction);

						UpdateAlpha();

						if (consumables.CurrentHandler.Pressed == false && consumables.canceled == false)
						{
							// On release, the aim snaps to the nearest suitable avatar when one is
							// near the chosen direction.
							if (GetBestProjectileDirection(consumableTrajectory.direction, out Vector3 bestDir))
							{
								consumableTrajectory.direction = bestDir;
							}
							
							gameManager.AvatarManager.LocalAvatar.WishDirection = consumableTrajectory.direction.normalized;
							if (consumableItem.Projectile)
							{
								gameManager.grenadeManager.Launch(consumableTrajectory, gameManager.AvatarManager.LocalAvatar.chosenConsumable, gameManager.LocalClientId);
							}
							
							gameManager.consumablesManger.UseChosenConsumable(gameManager.AvatarManager.LocalAvatar);
						}

						if (consumables.CurrentHandler.Pressed == false)
						{
							ResetConsumableAim();

							rocketZone.gameObject.SetActive(false);

							gameManager.AvatarManager.LocalAvatar.CurWeaponType = AvatarController.WeaponType.Shoot;
						}

						break;
				}
			}

			/// <summary>
			/// Chooses the nearest avatar that is within 20 units (400 is 20 squared) and within 30
			/// degrees of sourceDir. The avatar must be visible and visible to cameras, and must
			/// not be respawning. The returned direction is normalized and keeps its vertical part.
			/// A zero result means no match, so the method returns false.
			/// </summary>
			private bool GetBestProjectileDirection(Vector3 sourceDir, out Vector3 bestDir)
			{
				bestDir = Vector3.zero;
				float bestSqrDistance = float.MaxValue;
				var localAvatar = gameManager.AvatarManager.LocalAvatar;
				if (localAvatar == null)
				{
					return false;
				}
				
				foreach (var avatar in gameManager.AvatarManager.avatars)
				{
					if (avatar.id == localAvatar.id || avatar.CurrentState == AvatarController.State.Respawning ||
					    avatar.Visible == false || avatar.character.IsVisibleForCameras == false)
					{
						continue;
					}

					var dir = avatar.character.center.position - localAvatar.character.center.position;
					float sqrDistance = dir.sqrMagnitude;

					if (sqrDistance > 400)
					{
						continue;
					}
					
					if (sqrDistance > bestSqrDistance)
					{
						continue;
					}

					dir = dir.normalized;

					if (Vector3.Angle(sourceDir, dir) > 30)
					{
						continue;
					}

					bestSqrDistance = sqrDistance;

					bestDir = dir;
				}
				
				return bestDir != Vector3.zero;
			}
			


			/// <summary>
			/// Builds the projectile arc from the avatar toward direction times distance. It drops
			/// the end point onto the ground, solves the arc's coefficients, samples 10 points and
			/// cuts the arc at the first obstacle. It also moves the landing zone and can shorten
			/// consumableTrajectory.distance.
			/// </summary>
			void CalculateParabolicTrajectory(Vector3 direction, float distance)
			{
				// calculate trajectory end point
				var startPosition = gameManager.AvatarManager.LocalAvatar.character.transform.position;

				limitCircle.localPosition = startPosition;

				var endPosition = startPosition + direction * distance;

				// Casts down from maxHeight above the planned end point over twice that height to
				// find the ground. If nothing is hit, the end point is set maxHeight below the
				// planned point.
				var ray = new Ray
				{
					origin = endPosition + Vector3.up * Settings.Instance.grenadeSettings.maxHeight,
					direction = Vector3.down
				};

				var rayDistance = Settings.Instance.grenadeSettings.maxHeight * 2;

				if (Physics.Raycast(ray, out RaycastHit hit, rayDistance, trajectoryLayerMask))
				{
					endPosition = hit.point;
				}
				else
				{
					endPosition = ray.origin + ray.direction * rayDistance;
				}

				// calculate parabolic coefficients
				consumableTrajectory.startPosition = startPosition + Vector3.up * 1.7f;

				var height = endPosition.y - consumableTrajectory.startPosition.y;

				consumableTrajectory.distance = distance;

				// The arc's peak is the height gain, or zero if the target is lower, plus 0.3 per
				// unit of distance.
				var maxHeight = Mathf.Max(0, height) + 0.3f * consumableTrajectory.distance;

				// Height along the path at horizontal distance d is (a*d + b)*d. These values
				// place the peak at maxHeight and end at the height difference. For example, with
				// distance 10 and height 0: maxHeight is 3, b is 1.2, a is -0.12, the height at
				// d=5 is 3 and at d=10 is 0.
				consumableTrajectory.b = 2 * maxHeight * (1 + Mathf.Sqrt(1 - height / maxHeight)) / consumableTrajectory.distance;
				consumableTrajectory.a = -0.25f * consumableTrajectory.b * consumableTrajectory.b / maxHeight;

				zone.localPosition = endPosition;

				// calculate points
				const int pointsNumber = 10;


				// Ten points give nine equal steps. For example, a distance of 9 makes each step 1
				// unit.
				var step = consumableTrajectory.distance / (pointsNumber - 1);
				var previousPoint = consumableTrajectory.startPosition;

				var distanceSum = 0f;
				points.Clear();
				points.Add(previousPoint);

				consumableTrajectory.direction = direction;
				for (var i = 1; i < pointsNumber; ++i)
				{
					distanceSum += step;
					Vector3 pos = consumableTrajectory.startPosition + consumableTrajectory.direction * distanceSum;
					pos.y += (consumableTrajectory.a * distanceSum + consumableTrajectory.b) * distanceSum;

					// Each segment is linecast. At the first hit the arc ends there, the zone
					// moves to the hit point, and distance becomes the flat distance from the
					// start to the hit.
					if (Physics.Linecast(previousPoint, pos, out hit, trajectoryLayerMask))
					{
						points.Add(hit.point);
						zone.localPosition = hit.point;

						var traveledDistance = hit.point - consumableTrajectory.startPosition;
						traveledDistance.y = 0;

						consumableTrajectory.distance = traveledDistance.magnitude;
						break;
					}

					points.Add(pos);
					previousPoint = pos;
				}

				if (setInitialConsumableDistanceFlag)
				{
					initialConsumableDistance = distance;
					setInitialConsumableDistanceFlag = false;
				}
			}

			/// <summary>
			/// Sets a straight, flat path for Direction-target items. The direction comes from
			/// dragging (pulled toward a target for dashes and rolls) or, on the first frame
			/// without a drag, from auto-aim or the avatar's forward. The length is the reach plus
			/// any item modifier, cut short at the first obstacle.
			/// </summary>
			private void AimStraight()
			{
				var itemData = (ConsumableItemData) Settings.Instance.itemSettings.Items[
					gameManager.AvatarManager.LocalAvatar.chosenConsumable].data;
				var startPoint = gameManager.AvatarManager.LocalAvatar.character.center.transform.position;

				// The handler's vertical input chooses forward or backward along the camera
				// direction.
				if (consumables.CurrentHandler.Magnitude > 0f)
				{
					var handlerDirection = gameManager.CameraController.DirectionHorizontal;
					handlerDirection *= consumables.CurrentHandler.Direction.y;
					handlerDirection.Normalize();

					Vector3 targetAimDirection;
					Vector3 targetPosition;
					// For dashes and rolls, a target near the previous drag direction pulls the
					// aim. BestTarget's dot-product filter keeps only targets within about 45
					// degrees of inputDirection.
					if ((itemData.Dash || itemData.Roll) && BestTarget(
						gameManager.AvatarManager.LocalAvatar.character.center.position,
						gameManager.AvatarManager.LocalAvatarId,
						out targetAimDirection,
						out targetPosition,
						inputDirection
					))
					{
						// Turning the drag scales the lock down by how well the new direction
						// matches the old one, and holding it steady builds the lock back up to 1
						// at one unit per second. For example, a 60-degree turn halves it.
						var directionAlignment = Mathf.Max(0, Vector3.Dot(handlerDirection, inputDirection));
						lockWeight *= directionAlignment;
						lockWeight = Mathf.Min(lockWeight + Time.deltaTime, 1f);

						consumableTrajectory.direction = Vector3.Lerp(handlerDirection, targetAimDirection.normalized, lockWeight);
					}
					else
					{
						lockWeight = 0;
						consumableTrajectory.direction = handlerDirection;
					}

					inputDirection = handlerDirection;
				}
				else
				{
					lockWeight = 0;

					// Only on the first frame without a drag. Non-dash items auto-aim from the
					// weapon's bullet spawn, or from the body center if there is none.
					if (consumableAimed == false)
					{
						var shotOrigin = gameManager.AvatarManager.LocalAvatar.primaryWeapon.bulletSpawn != null
							? gameManager.AvatarManager.LocalAvatar.primaryWeapon.bulletSpawn.position
							: gameManager.AvatarManager.LocalAvatar.character.center.position;

						if (!itemData.Dash && !itemData.Roll && BestTarget(
							shotOrigin,
							gameManager.AvatarManager.LocalAvatarId,
							out Vector3 autoAimDirection,
							out _
						))
						{
							autoAimDirection.y = 0;
							consumableTrajectory.direction = autoAimDirection.normalized;
						}
						else
						{
							consumableTrajectory.direction = gameManager.AvatarManager.LocalAvatar.character.transform.forward;
						}
					}
				}

				consumableAimed = true;

				var endPoint = startPoint + consumableTrajectory.direction * itemData.ReachDistance;

				// The linecast below runs over the base ReachDistance, while range keeps the
				// modifier unless a hit replaces it with the hit distance.
				ItemModifier modifier;
				float range = itemData.ReachDistance;
				if (gameManager.AvatarManager.LocalAvatar.GetItemModifier(gameManager.AvatarManager.LocalAvatar.chosenConsumable, out modifier))
					range = itemData.ReachDistance + modifier.range;

				// Dashes and rolls sweep a sphere of radius 0.5 so the body stops at the first
				// wall. Other items use a thin line.
				if (itemData.Dash || itemData.Roll)
				{
					if (Physics.SphereCast(startPoint, 0.5f, consumableTrajectory.direction, out RaycastHit sphereHit, range, trajectoryLayerMask))
					{
						endPoint = sphereHit.point;
						range = sphereHit.distance;
					}
				}
				else if (Physics.Linecast(startPoint, endPoint, out RaycastHit hit, trajectoryLayerMask))
				{
					endPoint = hit.point;
					range = hit.distance;
				}

				// Dashes and rolls start from the avatar's feet position. Other items start from
				// the body center.
				consumableTrajectory.startPosition = (itemData.Dash || itemData.Roll) ? gameManager.AvatarManager.LocalAvatar.character.transform.position : startPoint;
				consumableTrajectory.distance = range;
				consumableTrajectory.a = 0;
				consumableTrajectory.b = 0;
			}

			/// <summary>
			/// Clears the preview fade, the aimed flag and the cancel flag, so the next consumable
			/// starts fresh.
			/// </summary>
			void ResetConsumableAim()
			{
				alpha = 0;
				consumableAimed = false;
				consumables.canceled = false;
			}

			/// <summary>
			/// Fades the preview in at 2 per second, reaching full in 0.5 s, or out while the aim
			/// is canceled. The result is kept between 0 and 1.
			/// </summary>
			void UpdateAlpha()
			{
				const float consumableZoneAlphaSpeed = 1f / 0.5f;

				if (consumables.canceled)
				{
					alpha -= Time.deltaTime * consumableZoneAlphaSpeed;
					if (alpha < 0)
					{
						alpha = 0;
					}
				}
				else
				{
					alpha += Time.deltaTime * consumableZoneAlphaSpeed;
					if (alpha > 1)
					{
						alpha = 1;
					}
				}
			}
			/// <summary>
			/// Returns the best target in front of the camera: the nearest driven vehicle that can
			/// be seen; if there is none, an avatar, with standing avatars preferred over kneeling
			/// ones; and then, unless isAuto is set, any closer enemy turret mine. aimDirection
			/// adds a cone of about 45 degrees. The out bestAimDirection is the unnormalized offset
			/// and hides the field of the same name. Choosing an avatar also writes the targetId
			/// field.
			/// </summary>
			internal bool BestTarget(Vector3 localPlayerCenter, int localPlayerId, out Vector3 bestAimDirection, out Vector3 bestTarget, Vector3? aimDirection = null, bool isAuto = false, bool invisible = false)
			{
				var cameraDirection = gameManager.CameraController.DirectionHorizontal;
				cameraDirection.y = 0;
				cameraDirection.Normalize();

				float bestSqrDistance = float.MaxValue;

				bestAimDirection = Vector3.zero;
				bestTarget = Vector3.zero;

				bool vehicleFound = false;

				foreach (var pair in gameManager.VehicleManager.vehicles)
				{
					if (pair.Value.Destroyed || pair.Value.DriverId == 0 || pair.Value.DriverId == gameManager.AvatarManager.LocalAvatarId)
					{
						continue;
					}
					
					var dirToVehicle = (pair.Value.center.position - localPlayerCenter).normalized;

					if (Vector3.Angle(cameraDirection, dirToVehicle) > Settings.Instance.playerSettings.maxAimAngle)
					{
						continue;
					}

					// A dot product below 0.7 means more than about 45.6 degrees away from the
					// requested aim direction.
					if (aimDirection.HasValue && Vector3.Dot(dirToVehicle, aimDirection.Value) < 0.7f)
					{
						continue;
					}

					// Visibility ray: it starts one unit behind the player center and runs 10
					// units toward the vehicle, so vehicles more than about 9 units away are never
					// picked.
					if (Physics.Raycast(new Ray(localPlayerCenter - dirToVehicle, dirToVehicle), out RaycastHit hit, 10, aimVehicleLayerMask))
					{
						var hitObject = hit.collider.GetColliderParent();
						if (gameManager.VehicleManager.GetVehicleByGameObject(hitObject) == pair.Value)
						{
							var position = pair.Value.center.position;
							var sqrDistance = position.SqrDistance(localPlayerCenter);
							
							if (sqrDistance < bestSqrDistance)
							{
								bestSqrDistance = sqrDistance;

								bestAimDirection = position - localPlayerCenter;
								bestTarget = position;

								vehicleFound = true;
							}
						}
					}
				}

				// Avatars and mines count as hidden if anything other than players, bounding
				// volumes, shields or items lies between them and the player.
				var mask = ~LayerMask.GetMask("Player", "Bounding", "Shield", "Item");

				if (!vehicleFound)
				{
					bool kneeFound = false;
					
					foreach (var avatar in gameManager.AvatarManager.avatars)
					{
						if (avatar.id == localPlayerId || avatar.CurrentState == AvatarController.State.Respawning)
							continue;

						// The invisible flag lets hidden avatars be chosen too.
						if ((!avatar.Visible || !avatar.character.IsVisibleForCameras) && !invisible)
						{
							continue;
						}
						
						var avatarPosition = avatar.character.center.position;
						var dirToAvatar = avatarPosition - localPlayerCenter;

						if (Vector3.Angle(cameraDirection, dirToAvatar) > Settings.Instance.playerSettings.maxAimAngle)
						{
							continue;
						}

						var sqrDistance = dirToAvatar.sqrMagnitude;
						var inFront = avatar.CurrentState != AvatarController.State.Knee;

						// A standing candidate (not Knee) replaces a kneeling best even if it is
						// farther away. A kneeling candidate never replaces a standing best.
						// Otherwise only a strictly nearer candidate is accepted. kneeFound is
						// true when the current best is standing.
						if (sqrDistance >= bestSqrDistance || kneeFound &&  inFront == false)
						{
							if (!kneeFound && inFront)
							{
							}
							else
							{
								continue;
							}
						}

						var distToAvatar = Mathf.Sqrt(sqrDistance);
						dirToAvatar /= distToAvatar;

						if (aimDirection.HasValue && Vector3.Dot(dirToAvatar, aimDirection.Value) < 0.7f)
						{
							continue;
						}

						// The ray starts one unit behind the center and runs distance plus one,
						// ending at the target's center. Any hit on it means the target is
						// blocked.
						if (Physics.Raycast(localPlayerCenter - dirToAvatar, dirToAvatar, distToAvatar + 1, mask))
						{
							continue;
						}
						
						bestSqrDistance = sqrDistance;

						bestAimDirection = avatarPosition - localPlayerCenter;
						bestTarget = avatarPosition;
						kneeFound = inFront;

						// Mines never change targetId, so it keeps the last avatar that was
						// accepted, even when a mine wins.
						targetId = avatar.id;
					}

					// Only mines in the Turret state that belong to another player count. They are
					// compared purely by distance, so a nearer turret beats an avatar.
					if (!isAuto)
					{
						foreach (var mine in gameManager.mineManager.mines)
						{
							if (mine.state != MineManager.MineState.Turret || mine.peer == localPlayerId)
							{
								continue;
							}

							var minePosition = mine.transform.position;
							var dirToMine = minePosition - localPlayerCenter;

							if (Vector3.Angle(cameraDirection, dirToMine) > Settings.Instance.playerSettings.maxAimAngle)
							{
								continue;
							}

							var sqrDistance = dirToMine.sqrMagnitude;
							if (sqrDistance >= bestSqrDistance)
							{
								continue;
							}

							var distToMine = Mathf.Sqrt(sqrDistance);
							dirToMine /= distToMine;

							if (aimDirection.HasValue && Vector3.Dot(dirToMine, aimDirection.Value) < 0.7f)
							{
								continue;
							}

							if (Physics.Raycast(localPlayerCenter - dirToMine, dirToMine, distToMine + 1, mask))
							{
								continue;
							}
							
							bestSqrDistance = sqrDistance;

							bestAimDirection = minePosition - localPlayerCenter;
							bestTarget = minePosition;
						}
					}
				}
				
				// True when anything was accepted, meaning the starting float.MaxValue was
				// replaced.
				return bestSqrDistance != float.MaxValue;
			}
			/// <summary>
			/// Same search as BestTarget, but with no camera-angle limit and no preference for
			/// standing avatars: the nearest qualifying avatar, or mine unless isAuto, wins
			/// outright once vehicles are ruled out.
			/// </summary>
			internal bool BestTargetWithoutCam(Vector3 localPlayerCenter, int localPlayerId, out Vector3 bestAimDirection, out Vector3 bestTarget, Vector3? aimDirection = null, bool isAuto = false, bool invisible = false)
			{
				float bestSqrDistance = float.MaxValue;

				bestAimDirection = Vector3.zero;
				bestTarget = Vector3.zero;

				bool vehicleFound = false;

				foreach (var pair in gameManager.VehicleManager.vehicles)
				{
					if (pair.Value.Destroyed || pair.Value.DriverId == 0 || pair.Value.DriverId == gameManager.AvatarManager.LocalAvatarId)
					{
						continue;
					}

					var dirToVehicle = (pair.Value.center.position - localPlayerCenter).normalized;

					if (aimDirection.HasValue && Vector3.Dot(dirToVehicle, aimDirection.Value) < 0.7f)
					{
						continue;
					}

					if (Physics.Raycast(new Ray(localPlayerCenter - dirToVehicle, dirToVehicle), out RaycastHit hit, 10, aimVehicleLayerMask))
					{
						var hitObject = hit.collider.GetColliderParent();
						if (gameManager.VehicleManager.GetVehicleByGameObject(hitObject) == pair.Value)
						{
							var position = pair.Value.center.position;
							var sqrDistance = position.SqrDistance(localPlayerCenter);
							
							if (sqrDistance < bestSqrDistance)
							{
								bestSqrDistance = sqrDistance;

								bestAimDirection = position - localPlayerCenter;
								bestTarget = position;

								vehicleFound = true;
							}
						}
					}
				}

				var mask = ~LayerMask.GetMask("Player", "Bounding", "Shield", "Item");

				if (!vehicleFound)
				{
					foreach (var avatar in gameManager.AvatarManager.avatars)
					{
						if (avatar.id == localPlayerId || avatar.CurrentState == AvatarController.State.Respawning)
							continue;

						if ((!avatar.Visible || !avatar.character.IsVisibleForCameras) && !invisible)
						{
							continue;
						}
						
						var avatarPosition = avatar.character.center.position;
						var dirToAvatar = avatarPosition - localPlayerCenter;

						var sqrDistance = dirToAvatar.sqrMagnitude;

						if (sqrDistance >= bestSqrDistance)
						{
							continue;
						}

						var distToAvatar = Mathf.Sqrt(sqrDistance);
						dirToAvatar /= distToAvatar;

						if (aimDirection.HasValue && Vector3.Dot(dirToAvatar, aimDirection.Value) < 0.7f)
						{
							continue;
						}

						if (Physics.Raycast(localPlayerCenter - dirToAvatar, dirToAvatar, distToAvatar + 1, mask))
						{
							continue;
						}
						
						bestSqrDistance = sqrDistance;

						bestAimDirection = avatarPosition - localPlayerCenter;
						bestTarget = avatarPosition;

						targetId = avatar.id;
					}

					if (!isAuto)
					{
						foreach (var mine in gameManager.mineManager.mines)
						{
							if (mine.state != MineManager.MineState.Turret || mine.peer == localPlayerId)
							{
								continue;
							}

							var minePosition = mine.transform.position;
							var dirToMine = minePosition - localPlayerCenter;

							var sqrDistance = dirToMine.sqrMagnitude;
							if (sqrDistance >= bestSqrDistance)
							{
								continue;
							}

							var distToMine = Mathf.Sqrt(sqrDistance);
							dirToMine /= distToMine;

							if (aimDirection.HasValue && Vector3.Dot(dirToMine, aimDirection.Value) < 0.7f)
							{
								continue;
							}

							if (Physics.Raycast(localPlayerCenter - dirToMine, dirToMine, distToMine + 1, mask))
							{
								continue;
							}
							
							bestSqrDistance = sqrDistance;

							bestAimDirection = minePosition - localPlayerCenter;
							bestTarget = minePosition;
						}
					}
				}
				
				return bestSqrDistance != float.MaxValue;
			}

			/// <summary>
			/// Only the driver, seat 1, sends controls. Other seats return without touching the
			/// vehicle.
			/// </summary>
			void Vehicle()
			{
				var avatar = gameManager.AvatarManager.LocalAvatar;

				if (avatar.VehicleSeatId != 1)
				{
					return;
				}

				var vehicle = gameManager.VehicleManager.GetVehicle(avatar.VehicleId);

				int throttle = 0;

				// Brake, or S, wins over throttle, or W, when both are held. Each gives a fixed
				// value of -1 or 1.
				if (brakeButton.IsPressed || Input.GetKey(KeyCode.S))
				{
					throttle = -1;
				}
				else if (throttleButton.IsPressed || Input.GetKey(KeyCode.W))
				{
					throttle = 1;
				}

				vehicle.controls.throttle = throttle;

				int steer = 0;

				// Steering has a dead zone of 0.2. Beyond it the value snaps to full left or full
				// right.
				if (steerJoystick.Input > 0.2f)
				{
					steer = 1;
				}
				else if (steerJoystick.Input < -0.2f)
				{
					steer = -1;
				}

				vehicle.controls.steer = steer;

				vehicle.controls.brake = false;
			}

			/// <summary>
			/// Called from the vehicle button's click listener. It enters the nearest vehicle when
			/// on foot and leaves when inside a vehicle; in any other state it does nothing.
			/// </summary>
			void VehicleButtonPressed()
			{
				var avatar = gameManager.AvatarManager.LocalAvatar;

				if (avatar.CurrentState == AvatarController.State.Foot)
				{
					gameManager.AvatarManager.LocalAvatar.TryEnterInNearestVehicle();
				}
				else if (avatar.CurrentState == AvatarController.State.InVehicle)
				{
					gameManager.AvatarManager.LocalAvatar.LeaveFromVehicle();
				}
			}

			/// <summary>
			/// Counts a press as right-pad only on the right half of the screen. In the editor that
			/// means the F key or the left mouse button; on devices it means any touch.
			/// </summary>
			bool RightPadPressed
			{
				get
				{
					if (Application.isEditor)
					{
						return Input.GetKey(KeyCode.F) || Input.GetMouseButton(0) && Input.mousePosition.x / Screen.width > 0.5f;
					}

					int touchCount = Input.touchCount;
					if (touchCount > 0)
					{
						for (int i = 0; i < touchCount; ++i)
						{
							// Compares the touch x as a fraction of the screen width. For example,
							// x = 800 on a 1280-wide screen is 0.625, which counts as the right
							// pad.
							if (Input.GetTouch(i).position.x / Screen.width > 0.5f)
							{
								return true;
							}
						}
					}

					return false;
				}
			}
		}
	}
}
