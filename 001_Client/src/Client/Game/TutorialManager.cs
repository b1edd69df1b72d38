/*
 * Runs the scripted single-player tutorial as a frame-driven state machine. Each Update call
 * advances stateTime, ticks every SimpleBotController, runs checks shared by all steps, then calls
 * the one Update* method for the current State. Each step waits for a condition, such as player
 * position, dialog visibility, bot health, loot count or animation progress. When the condition
 * holds, the step applies the side effects for the next step, assigns state and resets stateTime.
 * The constructor must run first: it creates the tutorial HUD pieces, finds scene objects by name
 * and locks input, which later steps unlock one piece at a time. Steps run in the order they
 * assign each other, not in enum order, and the last one loads the main menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Analytics;
using Client.Game.HUD;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.MonoBehaviours.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game
{
    class TutorialManager
    {
        /// <summary>
        /// Declaration order differs from play order. Play runs MoveHint, WaitForDialog1Close,
        /// WaitForBotMove, MoveToBush, WaitForMoveToBot, WaitForDialog2Close, then the rest as
        /// listed. Only comparisons against MoveHint, the first value, are used in Update.
        /// </summary>
        enum State
        {
            MoveHint,
            MoveToBush,
            WaitForDialog1Close,
            WaitForBotMove,
            WaitForMoveToBot,
            WaitForDialog2Close,
            WaitForFirstBlood,
            WaitForWeaponPickup,
            WaitForBarrelsExplode,
            WaitForBotKill,
            WaitForTrainStop,
            MoveToGrenadeRoom,
            MoveToGrenadeRoom2,
            GrenadeRoom,
            Victory
        }

        /// <summary>
        /// Drives one non-local avatar, first along the children of a named scene object and then,
        /// once movement completes, standing still with optional random bursts of fire.
        /// </summary>
        class SimpleBotController
        {
            /// <summary>
            /// A null waypointsObjectName makes the bot start already complete, so it stands and
            /// can shoot at once. Otherwise the named object must exist in the scene, or
            /// GameObject.Find returns null and the transform access throws.
            /// </summary>
            internal SimpleBotController(AvatarController avatar, string waypointsObjectName, bool enableAttack = false)
            {
                this.avatar = avatar;

                if (waypointsObjectName == null)
                {
                    IsCompleteMove = true;
                }
                else
                {
                    waypoints = GameObject.Find(waypointsObjectName).transform;
                    waypointsCount = waypoints.childCount;
                }

                this.enableAttack = enableAttack;
            }

            /// <summary>
            /// Does nothing for a dead avatar, so its last Velocity and Buttons stay as they were.
            /// </summary>
            internal void Update()
            {
                if (avatar.Health <= 0)
                {
                    return;
                }

                if (!IsCompleteMove)
                {
                    // Before moving, WishDirection is eased toward the current waypoint with
                    // factor deltaTime*20, about 0.33 at 60 frames per second.
                    var pos = waypoints.GetChild(waypointIndex).position;
                    avatar.WishDirection = Vector3.Lerp(avatar.WishDirection, (pos - avatar.character.transform.position).normalized, Time.deltaTime * 20f);

                    // Movement ends as soon as the target index is the last child, so the last
                    // waypoint is only turned toward. With three children, the bot walks to child
                    // 0, then child 1, and completes on the frame it targets child 2.
                    if (waypointIndex + 1 == waypointsCount)
                    {
                        IsCompleteMove = true;
                        return;
                    }

                    // Arrival uses a 0.4 radius in the XZ plane only, so height differences
                    // between bot and waypoint do not block progress.
                    if (Utility.DistanceXZ(pos, avatar.character.transform.position) <= .4f)
                    {
                        waypointIndex++;
                        return;
                    }

                    // Velocity is recomputed each frame as the unit vector toward the waypoint
                    // times moveSpeed.
                    avatar.IsEnabledLocalTransformSimulation = true;
                    avatar.Velocity = (pos - avatar.character.transform.position).normalized * moveSpeed;
                }
                else
                {
                    // Once movement is complete, leftover velocity decays toward zero with factor
                    // deltaTime*30 instead of stopping abruptly.
                    avatar.Velocity = Vector3.Lerp(avatar.Velocity, Vector3.zero, Time.deltaTime * 30f);

                    if (enableAttack)
                    {
                        // A held trigger is released after more than 0.3 seconds. Assigning
                        // Buttons.None clears every button, not only Fire.
                        if ((avatar.Buttons & Buttons.Fire) != 0)
                        {
                            shootDurationTime += Time.deltaTime;
                            if (shootDurationTime > .3f)
                            {
                                avatar.Buttons = Buttons.None;
                            }
                        }

                        // nextShootTime starts at zero, so the first burst begins on the first
                        // attacking frame. Each later burst starts 0.25 to 1.55 seconds after the
                        // previous one: 0.15 plus a random 0.1 to 1.4.
                        if (Time.time > nextShootTime)
                        {
                            nextShootTime = Time.time + .15f + UnityEngine.Random.Range(.1f, 1.4f);
                            avatar.Buttons |= Buttons.Fire;
                            shootDurationTime = 0f;
                        }
                    }
                    else
                    {
                        // With attack disabled, all buttons are cleared every frame, which also
                        // ends any burst in progress.
                        avatar.Buttons = Buttons.None;
                    }
                }
            }

            /// <summary>
            /// Set once and never cleared. Callers use it to tell bots still walking from bots
            /// ready to face and shoot the player.
            /// </summary>
            internal bool IsCompleteMove { get; private set; }
            internal readonly AvatarController avatar;
            /// <summary>
            /// Defaults to 3; every controller created by TutorialManager overrides it with 4.
            /// </summary>
            internal float moveSpeed = 3f;
            private readonly Transform waypoints;
            /// <summary>
            /// Writable, so TutorialManager can switch shooting on and off per frame after
            /// construction.
            /// </summary>
            internal bool enableAttack;

            /// <summary>
            /// Cached child count of the waypoint object; it stays 0 when no waypoints were given.
            /// </summary>
            private readonly int waypointsCount;
            private int waypointIndex;
            private float nextShootTime;
            private float shootDurationTime;
        }

        readonly GameManager gameManager;
        readonly HUDView hud;
        readonly Animation tutorialResultScreenAnimation;
        readonly Image tutorialCinematicUp;
        readonly Image tutorialCinematicDown;
        readonly Transform playerTarget;
        readonly GameObject attackHelp;
        readonly TutorialObjectCollection tutorialObjectCollection;
        readonly Transform grenadeSpawnpoints;

        /// <summary>
        /// Starts at MoveHint, the default enum value.
        /// </summary>
        State state;
        /// <summary>
        /// Seconds since the last state change. Some steps reset it every frame while waiting, so
        /// it measures time since a condition began rather than since entry.
        /// </summary>
        float stateTime;
        /// <summary>
        /// Guards the one-time creation of the grenade-room bot controllers.
        /// </summary>
        bool botStart;

        bool seatHintShow;
        /// <summary>
        /// Becomes true the first frame after MoveHint in which the local avatar is not crouched.
        /// Until then the seat button blinks.
        /// </summary>
        bool seatButtonPressed;

        bool barrelsNotificationShow;
        /// <summary>
        /// Incremented by the barrels' bullet callback from construction onward. The barrels step
        /// checks it.
        /// </summary>
        int barrelsHit;
        /// <summary>
        /// Guards the one-time removal of barrel collision after the explosion animation.
        /// </summary>
        bool barrelsCollisionDestroyed;

        bool battleDialogShow;
        bool botsRun;

        /// <summary>
        /// Bots currently ticked by Update. Entries are added in three steps, and only the first
        /// bot is removed, after it dies.
        /// </summary>
        readonly List<SimpleBotController> botControllers = new List<SimpleBotController>();

        /// <summary>
        /// Vehicle count read at construction; the grenade room step keeps it in sync each frame.
        /// </summary>
        int vehiclesCount;

        /// <summary>
        /// Set once the grenade first appears in the inventory. After that the step keeps at least
        /// one grenade.
        /// </summary>
        bool grenadePickup;
        /// <summary>
        /// Set once the avatar enters the UsingConsumable state. Until then the grenade slot is
        /// highlighted every frame.
        /// </summary>
        bool grenadeThrow;

        bool busCollision;

        /// <summary>
        /// Requires the tutorial scene objects named below to exist. Each GameObject.Find or
        /// FindObjectOfType result is used directly, so a missing object throws here.
        /// </summary>
        internal TutorialManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
            hud = gameManager.HUD;
            playerTarget = GameObject.Find("TutorialPlayerTarget").transform;

            // The attack help overlay is created hidden and shown only while the player must shoot
            // the first bot.
            attackHelp = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/Tutorial/AttackHelp"), hud.canvas.transform, false);
            attackHelp.SetActive(false);

            tutorialResultScreenAnimation = UnityEngine.Object.Instantiate(
                Resources.Load<GameObject>("Prefabs/UI/HUD/Tutorial/TutorialResultScreen"),
                hud.canvas.transform,
                false).GetComponent<Animation>();

            // Hides the player health bar for the whole tutorial; nothing in this class shows it
            // again.
            hud.playerHPProgressBar.gameObject.SetActive(false);

            // Top and bottom cinematic bars; Update fades them out once the player crouches or
            // leaves MoveHint.
            tutorialCinematicUp = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/Tutorial/TutorialCinematicUp"), hud.canvas.transform, false).GetComponent<Image>();
            tutorialCinematicDown = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/Tutorial/TutorialCinematicDown"), hud.canvas.transform, false).GetComponent<Image>();

            tutorialObjectCollection = UnityEngine.Object.FindObjectOfType<TutorialObjectCollection>();

            grenadeSpawnpoints = GameObject.Find("TutorialGrenadeSpawnPoints").transform;

            hud.moveJoystick.gameObject.SetActive(false);

            // Snapshot of the vehicle count before any tutorial vehicles are moved.
            vehiclesCount = gameManager.VehicleManager.vehicles.Count;

            // Hides the stats background by its instantiated name; this throws if no object has
            // that exact name.
            GameObject.Find("StatsBg(Clone)").SetActive(false);

            // The train animation runs at double speed; the train steps later wait for its wagons
            // to leave.
            tutorialObjectCollection.trainAnimator.SetFloat("VelocityMultiplier", 2f);

            Main.SendAnalyticsEventGlobal(new AnalyticsData("TutorialStart"));

            // The external collision and the bush marker stay hidden until the first bot finishes
            // walking in WaitForBotMove.
            tutorialObjectCollection.externalCollision.SetActive(false);
            tutorialObjectCollection.marker.SetActive(false);
            gameManager.HUD.seatButtonObject.SetActive(false);

            // Shooting, movement by input, camera rotation and the input manager all start
            // disabled. The first steps move the avatar by code, and later steps re-enable each
            // piece.
            gameManager.inputManager.disableAttack = true;

            // Counts every avatar bullet that hits the barrels, whatever the current state;
            // UpdateWaitForBarrelsExplode reads the total.
            tutorialObjectCollection.barrelsBulletReceiver.OnAvatarBulletReceived = controller => barrelsHit++;

            gameManager.inputManager.disableVelocityByInput = true;
            gameManager.inputManager.disableCameraRotate = true;

            hud.consumables.SetRollButtonEnabled(false);

            // Vehicle dust is hidden until the vehicles start moving in MoveToGrenadeRoom2.
            foreach (var vehicleDust in tutorialObjectCollection.vehicleDust)
            {
                vehicleDust.SetActive(false);
            }

            gameManager.disableInputManager = true;
        }

        /// <summary>
        /// Called once per frame by the owner. Bots are ticked before the state logic, so a state
        /// sees this frame's bot movement, such as a completed path.
        /// </summary>
        internal void Update()
        {
            stateTime += Time.deltaTime;

            foreach (var botController in botControllers)
            {
                botController.Update();
            }

            // MoveHint is the only value below MoveToBush, so this check runs in every state after
            // the first. It ends on the first non-crouched frame.
            if (!seatButtonPressed && state >= State.MoveToBush)
            {
                if (gameManager.AvatarManager.LocalAvatar.FootState != AvatarStates.FootState.Crouch)
                {
                    seatButtonPressed = true;
                    gameManager.HUD.seatButtonImage.color = Color.white;
                    gameManager.HUD.HideNotification();
                }
                else
                {
                    // Blinks the seat button every half second while crouched. For example,
                    // Time.time 3.2 gives 6, which is even, so the button is transparent;
                    // Time.time 3.6 gives 7, so it is opaque.
                    gameManager.HUD.seatButtonImage.color = (int) (Time.time * 2f) % 2 == 0 ? new Color(1f, 1f, 1f, 0f) : new Color(1f, 1f, 1f, 1f);
                }
            }

            // Fades both cinematic bars at 0.7 alpha per second once the player crouches or leaves
            // MoveHint. A fully opaque bar clears in about 1.4 seconds and then stays at zero.
            if (state > State.MoveHint || gameManager.AvatarManager.LocalAvatar.FootState == AvatarStates.FootState.Crouch)
            {
                var alpha = tutorialCinematicUp.color.a;
                alpha -= Time.deltaTime * .7f;
                if (alpha < 0f)
                    alpha = 0f;

                tutorialCinematicUp.color = new Color(0f, 0f, 0f, alpha);
                tutorialCinematicDown.color = new Color(0f, 0f, 0f, alpha);
            }

            AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
            // Tops the uzi back up to 30 whenever it is in the inventory, so the player cannot run
            // out of ammunition.
            if (localAvatar.Inventory.ContainsKey(gameManager.ItemManager.uziItemId) && localAvatar.Inventory[gameManager.ItemManager.uziItemId] < 30)
            {
                localAvatar.Inventory[gameManager.ItemManager.uziItemId] = 30;
            }

            // Polled only after the bus animation is enabled, and latched once the checker reports
            // wagons.
            if (!busCollision && tutorialObjectCollection.busAnimator.enabled)
            {
                if (!tutorialObjectCollection.busCollisionChecker.WagonsNotFound)
                {
                    busCollision = true;
                }
            }

            // Dispatches to exactly one step per frame. A step that changes state takes effect
            // from the next frame.
            switch (state)
            {
                case State.MoveHint:
                    UpdateMoveHint();
                    break;

                case State.MoveToBush:
                    UpdateMoveToBush();
                    break;

                case State.WaitForDialog1Close:
                    UpdateWaitForDialog1Close();
                    break;

                case State.WaitForBotMove:
                    UpdateWaitForBotMove();
                    break;

                case State.WaitForMoveToBot:
                    UpdateWaitMoveToBot();
                    break;

                case State.WaitForDialog2Close:
                    UpdateWaitForDialog2Close();
                    break;

                case State.WaitForFirstBlood:
                    UpdateWaitForFirstBlood();
                    break;

                case State.WaitForWeaponPickup:
                    UpdateWaitForWeaponPickup();
                    break;

                case State.WaitForBarrelsExplode:
                    UpdateWaitForBarrelsExplode();
                    break;

                case State.WaitForBotKill:
                    UpdateWaitForBotKill();
                    break;

                case State.WaitForTrainStop:
                    UpdateWaitForTrainStop();
                    break;

                case State.MoveToGrenadeRoom:
                    UpdateMoveToGrenadeRoom();
                    break;

                case State.MoveToGrenadeRoom2:
                    UpdateMoveToGrenadeRoom2();
                    break;

                case State.GrenadeRoom:
                    UpdateGrenadeRoom();
                    break;

                case State.Victory:
                    UpdateVictory();
                    break;
            }
        }

        /// <summary>
        /// Walks the avatar forward at 3.5 until it is within 0.5 of TutorialPlayerTarget.
        /// stateTime is held at zero on the way, so the 1.7-second wait counts from arrival.
        /// </summary>
        private void UpdateMoveHint()
        {
            if (Vector3.Distance(gameManager.AvatarManager.LocalAvatar.character.transform.position, playerTarget.position) > .5f)
            {
                gameManager.AvatarManager.LocalAvatar.Velocity = gameManager.AvatarManager.LocalAvatar.character.transform.forward * 3.5f;
                stateTime = 0f;
            }
            else
            {
                // At the target, the avatar crouches and movement input returns. These assignments
                // repeat each frame until the dialog opens.
                gameManager.AvatarManager.LocalAvatar.Buttons |= Buttons.Seat;

                gameManager.inputManager.disableVelocityByInput = false;
                gameManager.disableInputManager = false;

                if (stateTime > 1.7f)
                {
                    gameManager.HUD.ShowDialog(LocalizationManager.GetLocalizedValue("tutorial_message_1"), LocalizationManager.GetLocalizedValue("tutorial_response_1"));
                    state = State.WaitForDialog1Close;
                    stateTime = 0f;
                }
            }
        }

        /// <summary>
        /// Reached after WaitForBotMove. stateTime is held at zero while the bot dialog is open, so
        /// the crouch hint appears one second after the dialog closes.
        /// </summary>
        private void UpdateMoveToBush()
        {
            if (hud.DialogIsVisible)
            {
                stateTime = 0f;
            }
            else
            {
                hud.moveJoystick.gameObject.SetActive(true);
            }

            if (!seatHintShow && stateTime > 1f)
            {
                seatHintShow = true;
                // The 1000-second duration keeps the hint up until it is hidden explicitly, either
                // by standing up or in WaitForMoveToBot.
                gameManager.HUD.ShowNotification(HUDView.NotificationType.Default, LocalizationManager.GetLocalizedValue("tutorial_hint_1"), 1000f);
                gameManager.HUD.seatButtonObject.SetActive(true);
            }

            AvatarController avatar = gameManager.AvatarManager.LocalAvatar;

            // Inside this strip near the bush, input is disabled and the avatar is steered at 3.5
            // toward the first bot. botControllers[0] exists because WaitForDialog1Close added it
            // earlier.
            if (avatar.character.transform.position.x > -33.2f && avatar.character.transform.position.z > -4.6f && avatar.character.transform.position.z < -2.8f)
            {
                Vector3 dir = (botControllers[0].avatar.character.transform.position - avatar.character.transform.position);
                dir.y = 0f;
                dir.Normalize();
                gameManager.disableInputManager = true;
                // Atan2(x, z) gives the yaw from +Z toward +X, matching Unity's Y rotation. For
                // example, a direction of (1, 0, 0) yields 90 degrees.
                gameManager.CameraController.RotateToAngle(Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg);
                avatar.Velocity = dir * 3.5f;
            }

            // Arrival needs x above -31.4 and z above -3.45. The marker is destroyed and nulled,
            // the avatar stops, and input returns.
            if (avatar.character.transform.position.x > -31.4f && gameManager.AvatarManager.LocalAvatar.character.transform.position.z > -3.45f)
            {
                UnityEngine.Object.Destroy(tutorialObjectCollection.marker);
                tutorialObjectCollection.marker = null;
                avatar.Velocity = Vector3.zero;
                gameManager.disableInputManager = false;
                Main.SendAnalyticsEventGlobal(new AnalyticsData("TutorialMovedToBush"));
                state = State.WaitForMoveToBot;
                stateTime = 0f;
            }
        }

        /// <summary>
        /// Repeats the arrival test from MoveToBush, so if the avatar is still past the line on the
        /// next frame, this step advances at once. Otherwise it keeps steering the avatar toward
        /// the bot.
        /// </summary>
        private void UpdateWaitMoveToBot()
        {
            if (gameManager.AvatarManager.LocalAvatar.character.transform.position.x > -31.4f && gameManager.AvatarManager.LocalAvatar.character.transform.position.z > -3.45f)
            {
                // Clears the crouch set in MoveHint before the next dialog.
                gameManager.AvatarManager.LocalAvatar.Buttons &= ~Buttons.Seat;
                gameManager.HUD.HideNotification();

                gameManager.HUD.ShowDialog(LocalizationManager.GetLocalizedValue("tutorial_message_3"), LocalizationManager.GetLocalizedValue("tutorial_response_3"));
                state = State.WaitForDialog2Close;
                stateTime = 0f;
            }
            else
            {
                AvatarController avatar = gameManager.AvatarManager.LocalAvatar;

                if (avatar.character.transform.position.x > -33.2f && avatar.character.transform.position.z > -4.6f && avatar.character.transform.position.z < -2.8f)
                {
                    Vector3 dir = (botControllers[0].avatar.character.transform.position - avatar.character.transform.position);
                    dir.y = 0f;
                    dir.Normalize();
                    gameManager.disableInputManager = true;
                    gameManager.CameraController.RotateToAngle(Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg);
                    avatar.Velocity = dir * 3.5f;
                }
            }
        }

        /// <summary>
        /// After the first dialog closes, the first non-local avatar gets a waypoint controller at
        /// speed 4. First throws if there is no non-local avatar.
        /// </summary>
        private void UpdateWaitForDialog1Close()
        {
            if (!gameManager.HUD.DialogIsVisible)
            {
                AvatarController controller = gameManager.AvatarManager.avatars.First(a => !a.isLocalAvatar);
                controller.IsEnabledLocalTransformSimulation = true;
                botControllers.Add(
                    new SimpleBotController(controller, "TutorialBotWaypoints")
                    {
                        moveSpeed = 4f
                    });

                gameManager.CameraController.disableBinocularMode = true;

                state = State.WaitForBotMove;
                stateTime = 0f;
            }
        }

        /// <summary>
        /// While the bot walks, the camera follows it and stateTime stays at zero. Once the bot
        /// completes its path or dies, a 0.8-second pause runs before the next dialog.
        /// </summary>
        private void UpdateWaitForBotMove()
        {
            var botController = botControllers[0];
            if (botController.IsCompleteMove || botController.avatar.Health <= 0)
            {
                // Enabled every frame during the pause; enabling an active object again has no
                // further effect.
                tutorialObjectCollection.externalCollision.SetActive(true);

                if (stateTime >= .8f)
                {
                    hud.weaponSlots.SetEnabled(true);
                    hud.weaponSlots.SetVisible(true);
                    tutorialObjectCollection.marker.SetActive(true);
                    hud.ShowDialog(LocalizationManager.GetLocalizedValue("tutorial_message_2"), LocalizationManager.GetLocalizedValue("tutorial_response_2"));

                    // The shoot joystick stays hidden until the uzi is picked up in
                    // WaitForWeaponPickup.
                    hud.shootJoystick.gameObject.SetActive(false);
                    gameManager.inputManager.disableCameraRotate = false;
                    state = State.MoveToBush;
                    stateTime = 0f;
                }
            }
            else
            {
                stateTime = 0f;
                Vector3 dir = (botController.avatar.character.transform.position - gameManager.AvatarManager.LocalAvatar.character.transform.position);
                dir.y = 0f;
                dir.Normalize();
                gameManager.CameraController.RotateToAngle(Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg);
            }
        }

        /// <summary>
        /// After the second bot dialog closes, attack input opens. The move joystick is reset and
        /// velocity input disabled, so the player stands still while shooting the bot.
        /// </summary>
        private void UpdateWaitForDialog2Close()
        {
            if (!gameManager.HUD.DialogIsVisible)
            {
                gameManager.inputManager.disableAttack = false;
                attackHelp.SetActive(true);

                hud.moveJoystick.Reset(true);
                gameManager.inputManager.disableVelocityByInput = true;
                state = State.WaitForFirstBlood;
                stateTime = 0f;
            }
        }

        /// <summary>
        /// Always watches index 0, the bot created in WaitForDialog1Close.
        /// </summary>
        private void UpdateWaitForFirstBlood()
        {
            var botController = botControllers[0];
            if (botController.avatar.Health <= 0)
            {
                gameManager.inputManager.disableVelocityByInput = false;

                // Removing the dead bot stops it from being ticked. Its avatar is still read below
                // for the drop position.
                botControllers.RemoveAt(0);
                Main.SendAnalyticsEventGlobal(new AnalyticsData("TutorialKilledFirstBot"));

                attackHelp.SetActive(false);

                // Drops an uzi with loot id 700 at the bot's position. The same id is passed to
                // ApplyParabolicTrajectory so that drop gets the arc.
                gameManager.LootManager.SetItem(
                    700,
                    gameManager.ItemManager.uziItemId,
                    botController.avatar.character.transform.position);
                gameManager.LootManager.ApplyParabolicTrajectory(700);

                hud.ShowDialog(LocalizationManager.GetLocalizedValue("tutorial_message_4"), LocalizationManager.GetLocalizedValue("tutorial_response_4"));
                state = State.WaitForWeaponPickup;
                stateTime = 0f;
            }
        }

        /// <summary>
        /// Treats an empty loot list as the pickup signal, since the uzi drop is the only loot this
        /// step waits on.
        /// </summary>
        private void UpdateWaitForWeaponPickup()
        {
            if (gameManager.LootManager.items.Count == 0)
            {
                hud.ShowDialog(LocalizationManager.GetLocalizedValue("tutorial_message_5"), LocalizationManager.GetLocalizedValue("tutorial_response_5"));
                hud.shootJoystick.gameObject.SetActive(true);
                state = State.WaitForBarrelsExplode;
                stateTime = 0f;
            }
        }

        /// <summary>
        /// Shows the barrels hint once, after the pickup dialog closes. Its long duration keeps it
        /// up until the barrels explode.
        /// </summary>
        private void UpdateWaitForBarrelsExplode()
        {
            if (!barrelsNotificationShow && !hud.DialogIsVisible)
            {
                barrelsNotificationShow = true;
                gameManager.HUD.ShowNotification(HUDView.NotificationType.Default, LocalizationManager.GetLocalizedValue("tutorial_hint_2"), 1000f);
            }

            // Needs at least six bullet hits on the barrels, counted since construction.
            if (barrelsHit > 5)
            {
                CameraShake.Shake(1f, 1.3f);

                // Removes the truck collision and starts the explosion animation; the barrel
                // collision itself is removed later in WaitForBotKill.
                UnityEngine.Object.Destroy(tutorialObjectCollection.truckCollision);
                tutorialObjectCollection.truckCollision = null;
                tutorialObjectCollection.barrelsExplosionAnimator.enabled = true;

                Main.SendAnalyticsEventGlobal(new AnalyticsData("TutorialWeaponPickup"));

                hud.HideNotification();
                state = State.WaitForBotKill;
                stateTime = 0f;
            }
        }

        /// <summary>
        /// Each frame the step finishes the barrel cleanup, gates the battle dialog on position,
        /// spawns and aims the next bots, and ends once four kills are counted.
        /// </summary>
        private void UpdateWaitForBotKill()
        {
            if (!barrelsCollisionDestroyed)
            {
                // normalizedTime counts loops of the current animator state, so values above 7
                // mean the clip has run more than seven times its length. The collision is then
                // removed and the object moved to the Item layer once.
                if (tutorialObjectCollection.barrelsExplosionAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 7f)
                {
                    barrelsCollisionDestroyed = true;
                    tutorialObjectCollection.barrelsCollision.SetActive(false);

                    Utility.SetLayerRecursively(
                        tutorialObjectCollection.barrelsExplosionAnimator.gameObject,
                        LayerMask.NameToLayer("Item"));
                }
            }

            AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;

            if (localAvatar.character.transform.position.x > -16f && localAvatar.character.transform.position.z > 0f)
            {
                hud.weaponSlots.SetEnabled(true);
                hud.weaponSlots.SetVisible(true);
            }

            if (!battleDialogShow)
            {
                // The battle dialog opens when the player crosses x = -15.5, and bots are created
                // only after it closes.
                if (localAvatar.character.transform.position.x > -15.5f)
                {
                    battleDialogShow = true;
                    hud.ShowDialog(LocalizationManager.GetLocalizedValue("tutorial_message_6"), LocalizationManager.GetLocalizedValue("tutorial_response_6"));
                }
            }
            else
            {
                if (!botsRun && !hud.DialogIsVisible)
                {
                    botsRun = true;

                    int i = 0;

                    // Wraps up to three living non-local avatars, skipping dead ones and the local
                    // avatar. The first gets no path and shoots in place; the next two use
                    // TutorialBotWaypoints3 and TutorialBotWaypoints4, from i + 2 with i = 1 and
                    // 2.
                    foreach (var avatar in gameManager.AvatarManager.avatars)
                    {
                        if (avatar.Health <= 0 || avatar.isLocalAvatar)
                            continue;

                        botControllers.Add(new SimpleBotController(avatar, i == 0 ? null : string.Format("TutorialBotWaypoints{0}", i + 2), true) {moveSpeed = 4f});

                        i++;

                        if (i == 3)
                        {
                            break;
                        }
                    }
                }

                foreach (var botController in botControllers)
                {
                    // Only bots that have finished walking and are alive are aimed at the player.
                    if (!botController.IsCompleteMove || botController.avatar.Health <= 0)
                        continue;

                    // Overrides the constructor's attack flag each frame. Bots fire only while the
                    // player is past x = -15.5 and the bot is visible.
                    botController.enableAttack = localAvatar.character.transform.position.x > -15.5f && botController.avatar.Visible;
                    // Vector3.Lerp clamps t to 1, so a factor of 15 sets WishDirection straight to
                    // the unnormalized offset toward the player.
                    botController.avatar.WishDirection = Vector3.Lerp(botController.avatar.WishDirection, localAvatar.character.transform.position - botController.avatar.character.transform.position, 15f);
                }
            }

            // Compares the client's total kills, so the first bot counts toward the four.
            if (gameManager.LocalClient.kills >= 4)
            {
                Main.SendAnalyticsEventGlobal(new AnalyticsData("TutorialKilledNextBots"));

                state = State.WaitForTrainStop;
                stateTime = 0f;

                // Clears remaining loot and takes the primary weapon from the player before the
                // grenade section.
                gameManager.LootManager.Cleanup();

                localAvatar.ResetWeapon(false);
                localAvatar.Equipment.UnequipItem(EquipmentSlotType.PrimaryWeapon);
            }
        }

        /// <summary>
        /// Hides each wagon once it passes z = 32. When the checker reports no wagons, the railway
        /// gates open.
        /// </summary>
        private void UpdateWaitForTrainStop()
        {
            foreach (var wagon in tutorialObjectCollection.trainWagons)
            {
                if (wagon.transform.position.z > 32f)
                {
                    wagon.SetActive(false);
                }
            }

            if (tutorialObjectCollection.trainChecker.WagonsNotFound)
            {
                foreach (var railwayGateAnimator in tutorialObjectCollection.railwayGateAnimators)
                {
                    railwayGateAnimator.enabled = true;
                }

                state = State.MoveToGrenadeRoom;
                stateTime = 0f;
            }
        }

        /// <summary>
        /// Keeps hiding wagons past z = 32 until the player goes beyond x = 2.2. The bus animation
        /// then starts, and the first two living non-local avatars enter vehicles 1 and 2.
        /// </summary>
        private void UpdateMoveToGrenadeRoom()
        {
            foreach (var wagon in tutorialObjectCollection.trainWagons)
            {
                if (wagon.transform.position.z > 32f)
                {
                    wagon.SetActive(false);
                }
            }

            if (gameManager.AvatarManager.LocalAvatar.character.transform.position.x > 2.2f)
            {
                state = State.MoveToGrenadeRoom2;
                stateTime = 0f;

                tutorialObjectCollection.busAnimator.enabled = true;

                int i = 0;
                foreach (var avatar in gameManager.AvatarManager.avatars)
                {
                    if (avatar.Health <= 0 || avatar.isLocalAvatar)
                    {
                        continue;
                    }

                    // Pre-increment makes the vehicle indices 1 and 2, and the loop stops after
                    // the second.
                    avatar.EnterInVehicle(gameManager.VehicleManager.GetVehicle(++i), 0);

                    if (i == 2)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Once the player is past x = 8.6 and z = 22.7, the animated vehicles and their dust start
        /// and the grenade room marker is hidden.
        /// </summary>
        private void UpdateMoveToGrenadeRoom2()
        {
            Vector3 pos = gameManager.AvatarManager.LocalAvatar.character.transform.position;

            if (pos.x > 8.6f && pos.z > 22.7f)
            {
                foreach (var animatedVehicle in tutorialObjectCollection.animatedVehicles)
                {
                    animatedVehicle.enabled = true;
                }

                foreach (var vehicleDust in tutorialObjectCollection.vehicleDust)
                {
                    vehicleDust.SetActive(true);
                }

                tutorialObjectCollection.grenadeRoomMarker.SetActive(false);

                state = State.GrenadeRoom;
                stateTime = 0f;
            }
        }

        private void UpdateGrenadeRoom()
        {
            // Keeps the cached count equal to the current vehicle count.
            int vehiclesCount = gameManager.VehicleManager.vehicles.Count;
            if (vehiclesCount != this.vehiclesCount)
            {
                this.vehiclesCount = vehiclesCount;
            }

            // Runs once, three seconds into the step. Dust is detached first so destroying the
            // animated vehicles does not take it along.
            if (tutorialObjectCollection.animatedVehicles != null && stateTime > 3f)
            {
                foreach (var vehicleDust in tutorialObjectCollection.vehicleDust)
                {
                    // worldPositionStays is false, so each dust object's local position and
                    // rotation are kept as its new world values.
                    vehicleDust.transform.SetParent(null, false);
                }

                // animatedVehicles[i] hands its final pose to vehicle i + 1 and is destroyed. For
                // example, entry 0 moves vehicle 1.
                for (int i = 0; i < tutorialObjectCollection.animatedVehicles.Length; i++)
                {
                    Vector3 position = tutorialObjectCollection.animatedVehicles[i].transform.position;
                    Quaternion rot = tutorialObjectCollection.animatedVehicles[i].transform.rotation;
                    gameManager.VehicleManager.GetVehicle(i + 1).gameObject.transform.position = position;
                    gameManager.VehicleManager.GetVehicle(i + 1).gameObject.transform.rotation = rot;
                    UnityEngine.Object.Destroy(tutorialObjectCollection.animatedVehicles[i].gameObject);
                }

                tutorialObjectCollection.animatedVehicles = null;
            }

            // After 0.4 seconds, bot controllers are created once for living non-local avatars.
            // The first two found are skipped, and the next five, i = 2 to 6, get
            // TutorialBotWaypoints5 to TutorialBotWaypoints9.
            if (stateTime > .4f && !botStart)
            {
                botStart = true;

                int i = 0;
                foreach (var avatar in gameManager.AvatarManager.avatars)
                {
                    if (avatar.Health <= 0 || avatar.isLocalAvatar)
                        continue;

                    if (i >= 2)
                    {
                        botControllers.Add(new SimpleBotController(avatar, string.Format("TutorialBotWaypoints{0}", i + 3), true) {moveSpeed = 4f});
                    }

                    i++;

                    if (i == 7)
                    {
                        break;
                    }
                }
            }

            Vector3 localPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;

            // After the first pickup, the grenade count is restored to 1 whenever it drops below
            // one, so the player always has a grenade to throw.
            if (grenadePickup)
            {
                if (!localAvatar.Inventory.ContainsKey(gameManager.ItemManager.GrenadeItemId) || localAvatar.Inventory[gameManager.ItemManager.GrenadeItemId] < 1)
                {
                    localAvatar.Inventory[gameManager.ItemManager.GrenadeItemId] = 1;
                }
            }
            else if (!grenadePickup && localAvatar.Inventory.ContainsKey(gameManager.ItemManager.GrenadeItemId))
            {
                grenadePickup = true;
                hud.ShowDialog(LocalizationManager.GetLocalizedValue("tutorial_message_7"), LocalizationManager.GetLocalizedValue("tutorial_response_7"));
                Main.SendAnalyticsEventGlobal(new AnalyticsData("TutorialGrenadePickup"));
                hud.consumables.ForceHighlight(gameManager.ItemManager.GrenadeItemId);
            }

            // Entering UsingConsumable is taken as the first throw and stops the per-frame
            // highlight below.
            if (!grenadeThrow && localAvatar.CurrentState == AvatarController.State.UsingConsumable)
            {
                grenadeThrow = true;
            }

            if (!grenadeThrow)
            {
                hud.consumables.ForceHighlight(gameManager.ItemManager.GrenadeItemId);
            }

            // Within 0.6 of this fixed point, the move joystick is hidden and reset and the avatar
            // stops. It stays hidden, since this method never shows it again.
            if (Vector3.Distance(localPos, new Vector3(10.7f, 3.77f, 27.4f)) < .6f)
            {
                hud.moveJoystick.gameObject.SetActive(false);
                hud.moveJoystick.Reset(true);
                localAvatar.Velocity = Vector3.zero;
            }

            foreach (var botController in botControllers)
            {
                if (!botController.IsCompleteMove || botController.avatar.Health <= 0)
                    continue;

                // Same clamped Lerp as in WaitForBotKill: finished, living bots face the player
                // directly.
                botController.avatar.WishDirection = Vector3.Lerp(botController.avatar.WishDirection, localPos - botController.avatar.character.transform.position, 15f);
            }

            // With no grenade in the inventory and no loot on the ground, one grenade is placed at
            // each child of TutorialGrenadeSpawnPoints. Loot ids start at 20.
            if (!localAvatar.Inventory.ContainsKey(gameManager.ItemManager.GrenadeItemId) || localAvatar.Inventory[gameManager.ItemManager.GrenadeItemId] == 0)
            {
                if (gameManager.LootManager.items.Count == 0)
                {
                    int spawnPointCount = grenadeSpawnpoints.childCount;

                    for (int i = 0; i < spawnPointCount; i++)
                    {
                        gameManager.LootManager.SetItem(i + 20, gameManager.ItemManager.GrenadeItemId, grenadeSpawnpoints.GetChild(i).position);
                    }
                }
            }

            // Victory needs every living non-local avatar to be in a vehicle; the avatars seated
            // in MoveToGrenadeRoom are excluded this way.
            var count = gameManager.AvatarManager.avatars.Count(a => !a.isLocalAvatar && a.Health > 0 && a.CurrentState != AvatarController.State.InVehicle);
            if (count == 0)
            {
                tutorialResultScreenAnimation.Play();
                tutorialObjectCollection.finishHelicopter.SetActive(true);
                Main.SendAnalyticsEventGlobal(new AnalyticsData("TutorialFinish"));

                // Stores tutorial_state = 1 in PlayerPrefs when the tutorial ends.
                PlayerPrefs.SetInt("tutorial_state", 1);

                state = State.Victory;
                stateTime = 0f;
            }
        }

        /// <summary>
        /// For the first 2 seconds nothing happens. After that, a touch loads the main menu, and
        /// after 8 seconds it loads without one. Main.LoadMainMenu is called every frame until the
        /// scene changes.
        /// </summary>
        private void UpdateVictory()
        {
            if (stateTime > 2f)
            {
                if (stateTime > 8f || Input.touchCount > 0)
                {
                    Main.LoadMainMenu();
                }
            }
        }
    }
}
