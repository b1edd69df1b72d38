/*
 * Builds the in-game HUD from prefabs and refreshes it from game state on each Update call. The
 * constructor creates the HUD canvas and finds its child controls, and it hands itself to helper
 * views such as the minimap, map and weapon slots. It also instantiates a separate dialog canvas
 * and a separate kill-message canvas. Update fades the canvas, ticks any registered IUpdatable
 * observers, then, if there is a local client, ticks the helpers. It also updates counters, health
 * bars, aim, kill messages and the zone direction marker. Timed effects keep Time.time stamps in
 * fields that later Update calls compare against. The zone marker reads the ZoneInfo stored by
 * SetSafeZoneInfo.
 */
using System.Collections.Generic;
using Client.Game.Map;
using Client.Game.Vehicle;
using Client.Game.Zone;
using Client.MonoBehaviours;
using Client.MonoBehaviours.ProgressBar;
using Client.UI;
using Client.UI.Concealers;
using Client.UI.Concealers.Builders;
using Client.Game.HUD.WeaponSlots;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Client.Game.Items;

namespace Client.Game.HUD
{
    /// <summary>
    /// Observers added through AddObserver are ticked in Update before the local-client check, so
    /// they keep running even when no local client exists.
    /// </summary>
    internal class HUDView : IObservable<IUpdatable>
    {
        /// <summary>
        /// One builder is reused for several concealers: IsVisibleAtStart and TargetObject are
        /// changed between BuildConcealer calls, so each concealer gets the settings current at its
        /// build.
        /// </summary>
        private AlphaScaleConcealerBuilder alphaScaleConcealerBuilder;
        
        /// <summary>
        /// Full-screen image that Update fades out and then destroys; the field is null from then
        /// on and the fade code is skipped.
        /// </summary>
        private Image black;


        public readonly Minimap minimap;
        public readonly Map.Map map;
        public readonly PickUpLootViewManager pickUpView;
        public readonly GameManager gameManager;

        public readonly Scrollbar playerHPProgressBar;
        private readonly Scrollbar armorProgressBar;
        private readonly AlphaElement localPlayerMessageElement;
        private readonly Text playerMessage;

        private readonly ProgressBarBehaviour vehicleHPProgressBar;

        private readonly AirdropView airdropView;
        private readonly StealthImage stealthImage;
        public readonly PlayerZoneSchemeView zoneSchemeView;

        public readonly Canvas canvas;
        private readonly CanvasGroup canvasGroup;

        private readonly PlayerDamagedIndicator damageIndicator;

        public readonly MatchFinishedScreen matchFinishedScreen;

        internal readonly Transform zoneWorldMarker;


        private readonly NoiseMarkerView noiseMarkerView;

        /// <summary>
        /// Read once from the Target image's rect in the constructor; it is both the smallest
        /// crosshair size and the base that recoil scales.
        /// </summary>
        private float aimImageDefaultWidth;
        /// <summary>
        /// Written only by UpdateAimSettings and read by UpdateAim to place both crosshair images.
        /// </summary>
        private Vector3 aimPosition;
        /// <summary>
        /// Cleared by UpdateAim whenever the local avatar is not on foot with a Shoot weapon, so it
        /// must be set again through UpdateAimSettings.
        /// </summary>
        private bool aimEnabled;
        /// <summary>
        /// UpdateAim keeps this image fully transparent and resizes it; aimImage2 carries the
        /// visible alpha.
        /// </summary>
        private readonly Image aimImage;
        private readonly Image aimImage2;

        /// <summary>
        /// Positions the local player's HP bar against a tracked transform; its Target is switched
        /// in UpdateLocalAvatarInfo.
        /// </summary>
        private readonly ObjectTrackerForUI trackerForHPBar;

        /// <summary>
        /// Both pools only grow; entries beyond what the current frame needs are deactivated, not
        /// removed.
        /// </summary>
        private List<ProgressBar> progressbarsPool = new List<ProgressBar>();
        private List<Transform> deathMarkerPool = new List<Transform>();

        internal readonly WeaponSlots.WeaponSlots weaponSlots;

        internal readonly Consumables consumables;
        /// <summary>
        /// Kill count seen on the previous frame; a change raises the "+N" label, and the kills
        /// counter text shows this value.
        /// </summary>
        private int lastKillsAmount = 0;
        private readonly ITextMeshProUGUIAdapter killsCounterLabel;
        private readonly ITextMeshProUGUIAdapter playersLeftLabel;

        private readonly GameObject statsBg;

        private readonly Animator killsDiffAnimator;
        private readonly ITextMeshProUGUIAdapter killsDiffLabel;
        private readonly ITextMeshProUGUIAdapter playersDiffLabel;

        public readonly Joystick moveJoystick;
        public readonly Joystick shootJoystick;
        public readonly SteerJoystick steerJoystick;
        public readonly ExtendedButton brakeButton;
        public readonly ExtendedButton throttleButton;
        public readonly ActivateButton activateButton;
        public readonly RespawnTimer respawnTimer;
        public readonly ConsumeProgress consumeProgress;
        internal readonly GameObject seatButtonObject;
        internal readonly Image seatButtonImage;

        internal readonly SettingsWindow settings;

        private BuffView buffView;

        private ZoneInfo safeZoneInfo;

        /// <summary>
        /// Stays true after the dialog button clears dialogIsVisible until the hide animation
        /// stops, so the HUD keeps fading out through that animation.
        /// </summary>
        internal bool DialogIsVisible => dialogIsVisible || dialogAnimation.isPlaying;

        /// <summary>
        /// Each of these four properties maps a bool to Hide or Show on its concealer; every
        /// assignment calls Hide or Show, even if the value is unchanged.
        /// </summary>
        private bool JoysticksHidden
        {
            get { return !joysticksConcealer.IsVisible; }
            set
            {
                if (value)
                    joysticksConcealer.Hide();
                else
                    joysticksConcealer.Show();
            }
        }

        private bool WeaponSlotsHidden
        {
            get { return !weaponsSlotConcealer.IsVisible; }
            set
            {
                if (value)
                    weaponsSlotConcealer.Hide();
                else
                    weaponsSlotConcealer.Show();
            }
        }

        private bool PlayerHPProgressbarHidden
        {
            get { return !playerHPProgressbarConcealer.IsVisible; }
            set
            {
                if (value)
                    playerHPProgressbarConcealer.Hide();
                else
                    playerHPProgressbarConcealer.Show();
            }
        }

        private bool VehicleHPProgressbarHidden
        {
            get { return !vehicleHPProgressbarConcealer.IsVisible; }
            set
            {
                if (value)
                    vehicleHPProgressbarConcealer.Hide();
                else
                    vehicleHPProgressbarConcealer.Show();
            }
        }

        private readonly IObjectConcealer joysticksConcealer;
        private readonly IObjectConcealer weaponsSlotConcealer;
        private readonly IObjectConcealer vehicleHPProgressbarConcealer;
        private readonly IObjectConcealer playerHPProgressbarConcealer;

        private readonly Animation notificationAnimation;
        private readonly Animation dialogAnimation;

        private List<IUpdatable> observers = new List<IUpdatable>();

        private bool dialogIsVisible;

        private readonly ITextMeshProUGUIAdapter notificationText;
        private readonly ITextMeshProUGUIAdapter dialogMessageText;
        private readonly ITextMeshProUGUIAdapter dialogButtonText;
        private readonly Image notificationImage;

        /// <summary>
        /// Time.time when the current notification was shown; zero means no automatic hide is
        /// pending.
        /// </summary>
        private float notificationCurrentShowTime = 0;
        /// <summary>
        /// Seconds the notification stays up; HideNotification sets it to zero so that the next
        /// Update hides it.
        /// </summary>
        private float notificationShowTime = 0;
        /// <summary>
        /// Time.time of the last local player message; zero means none is waiting to be hidden.
        /// </summary>
        private float localPlayerMessageShowTime = 0;
        /// <summary>
        /// Victim names waiting for display; UpdateKillMessage takes one per three-second cycle.
        /// </summary>
        private readonly Queue<string> killMessageQueue = new Queue<string>();
        
        internal readonly Image shotProgressImage;
        internal readonly RectTransform shotProgressImageRectTransform;

        private DisconnectWindow connectionWindow;

        public readonly Description description;
        private readonly GameObject killCanvasObject;
        private readonly Animator[] killMessageAnimators;
        private readonly ParticleSystem[] killMessageParticleSystems;
        private readonly ITextMeshProUGUIAdapter killMessageText;
        /// <summary>
        /// The fade-out phase moves the text, so each new message starts again from this saved
        /// position.
        /// </summary>
        private readonly Vector3 killMessageTextOriginPos;
        /// <summary>
        /// Starts at 100 rather than zero, so the first Update already counts as past the
        /// three-second cycle and can show a queued message at once.
        /// </summary>
        private float killMessageLifeTime = 100;
        /// <summary>
        /// Set when a message's lifetime crosses 2.5 s and consumed on the next UpdateKillMessage
        /// call, which pulses the kills counter.
        /// </summary>
        private bool killMessageAnimatorPlay = false;

        /// <summary>
        /// Running totals shown as "+N" and "-N"; each resets to zero once its label has been up
        /// for more than 3 s.
        /// </summary>
        private int killsDiffValue = 0;
        private int playersDiffValue = 0;

        private float lastKillsDiffShowTime;
        private float lastPlayersDiffShowTime;
        /// <summary>
        /// Starts at zero, so on the first check the computed change is negative and only the
        /// players-left text is written, with no "-N" label.
        /// </summary>
        private int lastAlivePlayersCount;

        /// <summary>
        /// Order matters here: the canvas must exist before any child lookup, and later
        /// SetAsLastSibling calls decide which elements draw on top. gameManager is assigned only
        /// after AirdropView and several other helpers are built with this, so their constructors
        /// cannot read it through this object.
        /// </summary>
        public HUDView(GameManager gameManager)
        {

            canvas = Object.Instantiate(Resources.Load<Canvas>("Prefabs/UI/HUD/GameCanvas"));

            canvasGroup = canvas.GetComponent<CanvasGroup>();
            // The HUD starts invisible and non-interactive; Update fades it in once a local avatar
            // exists and nothing calls for hiding.
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;

            var fpsCounter = canvas.transform.Find("FPSCounter").GetComponent<FPSCounter>();
            fpsCounter.gameManager = gameManager;

            airdropView = new AirdropView(this);

            playerHPProgressBar = canvas.transform.FindChildComponent<Scrollbar>("HPProgressbar");
            playerHPProgressBar.size = 1;
            armorProgressBar = playerHPProgressBar.transform.FindChildComponent<Scrollbar>("ArmorProgressbar");
            // The armor bar stays hidden until UpdateLocalAvatarInfo sees Armor above zero.
            armorProgressBar.gameObject.SetActive(false);

            var playerMessageGO = playerHPProgressBar.transform.Find("Message").gameObject;
            playerMessage = playerMessageGO.GetComponent<Text>();
            localPlayerMessageElement = playerMessageGO.GetComponent<AlphaElement>();

            vehicleHPProgressBar = canvas.transform.FindChildComponent<ProgressBarBehaviour>("CarHPProgressbar");
            vehicleHPProgressBar.SetFillerSizeAsPercentage(100);
            stealthImage = new StealthImage(this);

            trackerForHPBar =
                new ObjectTrackerForUI(canvas, Camera.main)
                {
                    Offset = Settings.Instance.playerHpProgressbarOffset
                };
            trackerForHPBar.SetUITarget((RectTransform)playerHPProgressBar.transform);

            this.gameManager = gameManager;

            alphaScaleConcealerBuilder = new AlphaScaleConcealerBuilder(this);

            damageIndicator = new PlayerDamagedIndicator(this);

            pickUpView = new PickUpLootViewManager(this, alphaScaleConcealerBuilder);

            // Puts the local HP bar after all children added so far, so it draws above them;
            // pooled enemy bars are later inserted at its index.
            playerHPProgressBar.transform.SetAsLastSibling();

            weaponSlots =
                new WeaponSlots.WeaponSlots(this)
                {
                    OnReloadButtonClick = OnReloadWeaponButton
                };

            moveJoystick = canvas.transform.FindChildComponent<Joystick>("Joysticks/Move");
            shootJoystick = canvas.transform.FindChildComponent<Joystick>("Joysticks/Look");

            steerJoystick = new SteerJoystick(this);

            brakeButton = canvas.transform.FindChildComponent<ExtendedButton>("BrakeButton");
            brakeButton.pressOnPointerEnter = true;
            throttleButton = canvas.transform.FindChildComponent<ExtendedButton>("ThrottleButton");
            throttleButton.pressOnPointerEnter = true;

            seatButtonObject = Object.Instantiate(
                Resources.Load<GameObject>("Prefabs/UI/HUD/SeatButton"),
                canvas.transform,
                false);

            var seatButton = seatButtonObject.GetComponent<Button>();
            seatButton.onClick.AddListener(ChangeSeatState);

            seatButtonImage = seatButtonObject.GetComponent<Image>();

            // The reach is scaled by the ratio of window width to display resolution width, and
            // the move stick gets a third of it. Example: Origin width 300, Screen.width 1280,
            // resolution width 1920 gives 300 × 1280 / 1920 = 200 for shooting and 66 for moving.
            var moveOriginWidth = ((RectTransform)moveJoystick.transform.Find("Origin")).rect.width;
            moveJoystick.maxDistance = moveOriginWidth * Screen.width * 0.33f / Screen.currentResolution.width;

            var shootOriginWidth = ((RectTransform)shootJoystick.transform.Find("Origin")).rect.width;
            shootJoystick.maxDistance = shootOriginWidth * Screen.width / Screen.currentResolution.width;
            
            // The dead zone is 15% of the reach: with a reach of 200, input within 30 units of the
            // centre falls in the dead zone.
            shootJoystick.deadZone = shootJoystick.maxDistance * 0.15f;

            activateButton = new ActivateButton(this);

            zoneSchemeView =
                new PlayerZoneSchemeView(gameManager.AvatarManager, canvas.transform, alphaScaleConcealerBuilder);

            respawnTimer = new RespawnTimer(this);

            statsBg = Object.Instantiate(
                Resources.Load<GameObject>("Prefabs/UI/HUD/StatsBg"),
                canvas.transform,
                false);

            killsCounterLabel = Object.Instantiate(
                Resources.Load<GameObject>(ResourcesInfo.killsCounterLabelPrefab),
                canvas.transform,
                false).GetComponent<ITextMeshProUGUIAdapter>();

            playersLeftLabel = Object.Instantiate(
                Resources.Load<GameObject>(ResourcesInfo.playersLeftLabel),
                canvas.transform,
                false).GetComponent<ITextMeshProUGUIAdapter>();

            killsDiffAnimator = killsCounterLabel.GameObject.GetComponent<Animator>();
            playersDiffLabel = playersLeftLabel.GameObject.transform.Find<ITextMeshProUGUIAdapter>("Diff");
            killsDiffLabel = killsCounterLabel.GameObject.transform.Find<ITextMeshProUGUIAdapter>("Diff");

            matchFinishedScreen = new MatchFinishedScreen(this);

            minimap = new Minimap(this);

            // Moves the red vignette after the elements added above, so it draws over them.
            canvas.transform.Find("RedVignette").SetAsLastSibling();

            // The first three concealers start visible; the flag is switched off before the
            // vehicle bar's concealer is built, so that bar starts hidden.
            alphaScaleConcealerBuilder.IsVisibleAtStart = true;
            alphaScaleConcealerBuilder.TargetObject = canvas.transform.Find("Joysticks").gameObject;
            joysticksConcealer = alphaScaleConcealerBuilder.BuildConcealer();
            alphaScaleConcealerBuilder.TargetObject = weaponSlots.transform.gameObject;
            weaponsSlotConcealer = alphaScaleConcealerBuilder.BuildConcealer();
            alphaScaleConcealerBuilder.TargetObject = playerHPProgressBar.gameObject;
            playerHPProgressbarConcealer = alphaScaleConcealerBuilder.BuildConcealer();
            alphaScaleConcealerBuilder.IsVisibleAtStart = false;
            alphaScaleConcealerBuilder.TargetObject = vehicleHPProgressBar.gameObject;
            vehicleHPProgressbarConcealer = alphaScaleConcealerBuilder.BuildConcealer();

            var descriptionPrefab = Resources.Load<Description>("Prefabs/UI/HUD/Description");
            description = Object.Instantiate(descriptionPrefab, canvas.transform);

            consumables = new Consumables(this);

            consumeProgress = new ConsumeProgress(this);

            aimImage = canvas.transform.FindChildComponent<Image>("Target");
            aimImageDefaultWidth = aimImage.rectTransform.rect.width;
            aimImage2 = canvas.transform.FindChildComponent<Image>("Target2");

            connectionWindow = canvas.transform.FindChildComponent<DisconnectWindow>("ConnectionWindow");
            buffView = canvas.transform.FindChildComponent<BuffView>("BuffView");
            buffView.gameManager = gameManager;

            var notificationPrefab = Resources.Load<GameObject>("Prefabs/UI/HUD/Notification");
            notificationAnimation = Object.Instantiate(notificationPrefab, canvas.transform, false)
                .GetComponent<Animation>();
            notificationText = notificationAnimation.transform.Find<ITextMeshProUGUIAdapter>("Text");
            notificationImage = notificationAnimation.transform.Find<Image>("Mask/Image");

            // The dialog and kill canvases are separate roots outside the HUD canvas, so the
            // CanvasGroup alpha fade in Update does not affect them.
            var dialogCanvas = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/DialogCanvas"));
            dialogAnimation = dialogCanvas.GetComponentInChildren<Animation>();
            dialogMessageText = dialogCanvas.transform.Find<ITextMeshProUGUIAdapter>("Dialog/Message");
            dialogButtonText = dialogCanvas.transform.Find<ITextMeshProUGUIAdapter>("Dialog/Button/Text");
            // The button only starts the hide animation and clears the flag; DialogIsVisible stays
            // true until that animation stops.
            dialogCanvas.transform.Find<Button>("Dialog/Button").onClick.AddListener(() =>
            {
                dialogAnimation.Play("DialogHide");
                dialogIsVisible = false;
            });

            var killCanvas = Object.Instantiate(Resources.Load<Canvas>("Prefabs/UI/HUD/KillCanvas"));
            killCanvasObject = killCanvas.gameObject;
            // All animators and particle systems under the kill canvas are started together for
            // each new kill message.
            killMessageAnimators = killCanvasObject.GetComponentsInChildren<Animator>();
            killMessageParticleSystems = killCanvasObject.GetComponentsInChildren<ParticleSystem>();
            killMessageText = killCanvas.transform.Find<ITextMeshProUGUIAdapter>("Message");
            killMessageTextOriginPos = killMessageText.GameObject.transform.localPosition;
            // The kill canvas stays inactive until UpdateKillMessage takes a name from the queue.
            killCanvasObject.SetActive(false);

            map = new Map.Map(this);

            connectionWindow.transform.SetAsLastSibling();

            // The as cast leaves the field null when the game manager is not a
            // MultiplayerGameManager.
            connectionWindow.multiplayerGameManager = gameManager as MultiplayerGameManager;

            settings = new SettingsWindow(this);

            // The tutorial strips out the minimap, counters, FPS counter, settings button, weapon
            // slots and move joystick; BalanceTest below removes only the first three.
            if (gameManager.gameMode == GameManager.GameMode.Tutorial)
            {
                minimap.Disable();
                killsCounterLabel.Enabled = playersLeftLabel.Enabled = false;
                canvas.transform.Find("FPSCounter").gameObject.SetActive(false);
                settings.settingsButtonObject.SetActive(false);
                weaponSlots.SetVisible(false);
                weaponSlots.SetEnabled(false);
                moveJoystick.gameObject.SetActive(false);
            }

            if (gameManager.gameMode == GameManager.GameMode.BalanceTest)
            {
                minimap.Disable();
                killsCounterLabel.Enabled = playersLeftLabel.Enabled = false;
                canvas.transform.Find("FPSCounter").gameObject.SetActive(false);
            }

            // A world-space object rather than a canvas child; Update places it at the avatar and
            // turns it toward the next safe zone.
            zoneWorldMarker = Object.Instantiate(Resources.Load<GameObject>("Prefabs/ZoneWorldMarker")).transform;
            zoneWorldMarker.gameObject.SetActive(false);

            shotProgressImage =
                Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/ShotProgressImage"), canvas.transform,
                    false).GetComponent<Image>();
            shotProgressImage.enabled = false;
            shotProgressImageRectTransform = (RectTransform)shotProgressImage.transform;

            noiseMarkerView = new NoiseMarkerView(gameManager);

            black = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/Black"), canvas.transform, false)
                .GetComponent<Image>();

            // Moves the settings button and both counters under statsBg, so hiding statsBg during
            // a finishing move hides them together; false keeps their local layout values.
            settings.settingsButtonObject.transform.SetParent(statsBg.transform, false);
            playersLeftLabel.GameObject.transform.SetParent(statsBg.transform, false);
            killsCounterLabel.GameObject.transform.SetParent(statsBg.transform, false);
        }

        /// <summary>
        /// Duplicate registrations are ignored, so each observer is ticked once per Update.
        /// </summary>
        public void AddObserver(IUpdatable observer)
        {
            if (observers.Contains(observer))
                return;
            observers.Add(observer);
        }

        /// <summary>
        /// Removing an observer that was never added changes nothing.
        /// </summary>
        public void RemoveObserver(IUpdatable observer)
        {
            observers.Remove(observer);
        }

        /// <summary>
        /// P loads the main menu and returns before anything else runs. The local-client check
        /// returns early, so the canvas fade, the black fade and the observers still run without a
        /// client, but nothing after that check does.
        /// </summary>
        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.F6))
            {
                // F6 queues a test kill message through the normal queue.
                ShowKillMessage("Killed player");
            }

            if (Input.GetKeyDown(KeyCode.P))
            {
                Main.LoadMainMenu();
                return;
            }

            var localAvatar = gameManager.AvatarManager.LocalAvatar;
            if (localAvatar != null)
            {
                // The HUD fades out while a dialog is up or the avatar is on a parachute.
                var isHideCanvas = DialogIsVisible || localAvatar.CurrentState == AvatarController.State.Parachute;

                canvasGroup.interactable = !isHideCanvas;
                var alpha = canvasGroup.alpha;
                // Alpha moves 2 per second: at a deltaTime of 0.016 it changes by 0.032 a frame,
                // about 31 frames from 0 to 1.
                alpha = Mathf.Clamp01(alpha + (isHideCanvas ? -Time.deltaTime * 2f : Time.deltaTime * 2f));
                canvasGroup.alpha = alpha;
                if (isHideCanvas)
                {
                    moveJoystick.Reset();
                }
            }

            if (black != null)
            {
                var color = black.color;

                var delta = Time.deltaTime;
                // Capping the step at 0.05 means one long frame cannot skip the fade; from full
                // alpha it takes at least 20 calls.
                if (delta > 0.05f)
                {
                    delta = 0.05f;
                }

                color.a -= delta;
                if (color.a <= 0)
                {
                    Object.Destroy(black.gameObject);
                    black = null;
                }
                else
                {
                    black.color = color;
                }
            }

            // Null entries are removed during the pass; i-- keeps the index on the element that
            // moved into the freed slot.
            for (var i = 0; i < observers.Count; i++)
            {
                if (observers[i] == null)
                {
                    Debug.LogWarning("Observer == null, removing it from the list...");
                    observers.RemoveAt(i--);
                    continue;
                }
                observers[i].Update();
            }

            var localPlayer = gameManager.LocalClient;
            if (localPlayer == null)
            {
                return;
            }

            pickUpView.Update();

            steerJoystick.Update();
            damageIndicator.Update();
            respawnTimer.Update();
            minimap.Update();
            map.Update();

            trackerForHPBar.Update();
            stealthImage.Update();
            consumeProgress.Update();
            consumables.Update();

            // UpdateLocalPlayerInfo runs before UpdateDiffLabels, so a new kill's label is drawn
            // at delta zero in the same frame.
            UpdateLocalPlayerInfo(localPlayer);
            UpdateLocalAvatarInfo(localAvatar);
            UpdatePlayersLeftLabel();
            UpdateDiffLabels();
            UpdateEnemiesProgressbars();
            UpdateKillMessage();
            airdropView.Update();
            settings.Update();

            if (localAvatar != null)
                weaponSlots.Update(localAvatar);

            UpdateAim(localAvatar);

            // Waiting until no animation plays lets the show animation finish before the hide
            // starts. Example: shown at t = 10 with showTime 5, it hides on the first frame after
            // t = 15 when the animation is idle.
            if (notificationCurrentShowTime > 0 && Time.time - notificationCurrentShowTime > notificationShowTime &&
                !notificationAnimation.isPlaying)
            {
                notificationAnimation.Play("NotificationHide");
                notificationCurrentShowTime = 0;
            }

            // Hide is called on every frame past 3 s until the element reports IsHidden; only then
            // is the timer cleared.
            if (localPlayerMessageShowTime > 0 && Time.time - localPlayerMessageShowTime > 3)
            {
                localPlayerMessageElement.Hide();
                if (localPlayerMessageElement.IsHidden)
                {
                    localPlayerMessageShowTime = 0;
                }
            }


            // Both points are flattened to y = 0, and the zone centre's 2D x and y become world x
            // and z plus MapOffset. Comparing squared lengths avoids a square root: with a radius
            // of 10, any distance below 10 (squared 100) hides the marker.
            if (gameManager.gameMode != GameManager.GameMode.Tutorial && localAvatar != null)
            {
                var worldPosition = localAvatar.character.transform.position;
                worldPosition.y = 0f;
                var markerPosition = new Vector3(safeZoneInfo.nextZone.center.x, 0f, safeZoneInfo.nextZone.center.y) +
                                     gameManager.MapOffset;

                var direction = markerPosition - worldPosition;
                direction.y = 0f;

                if (direction.sqrMagnitude < safeZoneInfo.nextZone.radius * safeZoneInfo.nextZone.radius)
                {
                    if (zoneWorldMarker.gameObject.activeSelf)
                        zoneWorldMarker.gameObject.SetActive(false);
                }
                else
                {
                    if (!zoneWorldMarker.gameObject.activeSelf)
                        zoneWorldMarker.gameObject.SetActive(true);
                    direction.Normalize();
                    // Atan2(x, z) measures yaw from +Z toward +X, which matches Unity's Y-axis
                    // Euler rotation: direction (3, 0, 4) gives about 36.87 degrees, and (1, 0, 0)
                    // gives 90.
                    var markerYaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
                    zoneWorldMarker.transform.position = localAvatar.character.transform.position;
                    zoneWorldMarker.transform.rotation = Quaternion.Euler(0f, markerYaw, 0f);
                }

                noiseMarkerView.Update();
            }
        }

        /// <summary>
        /// Update reads nextZone from this value each frame outside the tutorial while a local
        /// avatar exists.
        /// </summary>
        internal void SetSafeZoneInfo(ZoneInfo safeZoneInfo)
        {
            this.safeZoneInfo = safeZoneInfo;
        }

        /// <summary>
        /// Calling again while a message is shown restarts its three-second timer.
        /// </summary>
        internal void ShowLocalPlayerMessage(string text)
        {
            localPlayerMessageShowTime = Time.time;
            localPlayerMessageElement.Show();
            playerMessage.text = text;
        }

        /// <summary>
        /// showTime defaults to 5 seconds, measured from this call; the text is replaced at once,
        /// even if a notification is already up.
        /// </summary>
        internal void ShowNotification(NotificationType type, string text, float showTime = 5)
        {
            notificationCurrentShowTime = Time.time;
            notificationShowTime = showTime;

            notificationAnimation.Play("NotificationShow");
            notificationText.Text = text;
        }

        internal void ShowDialog(string messageText, string buttonText)
        {
            dialogAnimation.Play("DialogShow");
            dialogMessageText.Text = messageText;
            dialogButtonText.Text = buttonText;
            dialogIsVisible = true;
        }

        /// <summary>
        /// This has effect only while a notification is pending (notificationCurrentShowTime above
        /// zero); the next idle Update then plays the hide animation.
        /// </summary>
        internal void HideNotification()
        {
            notificationShowTime = 0;
        }

        /// <summary>
        /// Example: the count drops from 20 to 17, so died is 3 and the label shows "-3"; two more
        /// deaths within 3 s make it "-5". A rise in the count only rewrites the players-left text.
        /// </summary>
        private void UpdatePlayersLeftLabel()
        {
            if (lastAlivePlayersCount != gameManager.alivePlayersCount)
            {
                int died = lastAlivePlayersCount - gameManager.alivePlayersCount;
                lastAlivePlayersCount = gameManager.alivePlayersCount;

                if (died > 0)
                {
                    playersDiffValue += died;
                    lastPlayersDiffShowTime = Time.time;

                    playersDiffLabel.Text = "-" + playersDiffValue;
                    playersDiffLabel.Enabled = true;
                }
                playersLeftLabel.Text = gameManager.alivePlayersCount.ToString();
            }
        }

        /// <summary>
        /// For the first 0.5 s the font goes from 44 to 55 and back along sin(πp); at delta 0.25, p
        /// is 0.5 and the size is 55. Alpha falls from 1 to 0 between 2.5 and 3 s, so at delta 2.75
        /// it is 0.5. Past 3 s the label is disabled and its total is reset, and this repeats every
        /// frame.
        /// </summary>
        private void UpdateDiffLabels()
        {
            var delta = Time.time - lastKillsDiffShowTime;
            if (delta > 3)
            {
                killsDiffLabel.Enabled = false;
                killsDiffValue = 0;
            }
            else
            {
                float showProgress = Mathf.Min(delta, 0.5f) / 0.5f;
                killsDiffLabel.FontSize = Mathf.Lerp(44, 55, Mathf.Sin(showProgress * Mathf.PI));

                var color = killsDiffLabel.Color;
                color.a = 1f - Mathf.InverseLerp(2.5f, 3f, delta);
                killsDiffLabel.Color = color;
            }

            delta = Time.time - lastPlayersDiffShowTime;
            if (delta > 3)
            {
                playersDiffLabel.Enabled = false;
                playersDiffValue = 0;
            }
            else
            {
                float showProgress = Mathf.Min(delta, 0.5f) / 0.5f;
                playersDiffLabel.FontSize = Mathf.Lerp(44, 55, Mathf.Sin(showProgress * Mathf.PI));

                var color = playersDiffLabel.Color;
                color.a = 1f - Mathf.InverseLerp(2.5f, 3f, delta);
                playersDiffLabel.Color = color;
            }
        }

        /// <summary>
        /// UpdateAim reads these values on its next call; Update runs it every frame while a local
        /// client exists.
        /// </summary>
        public void UpdateAimSettings(Vector3 aimPos, bool isEnabled)
        {
            aimEnabled = isEnabled;
            aimPosition = aimPos;
        }

        /// <summary>
        /// A null playerInfo counts as zero kills. Each detected change adds one to the diff,
        /// whatever its size or sign, and restarts the 3-second label timer.
        /// </summary>
        private void UpdateLocalPlayerInfo(Network.PlayerInfo playerInfo)
        {
            int kills = 0;
            if (playerInfo != null)
            {
                kills = playerInfo.kills;
            }

            if (lastKillsAmount != kills)
            {
                killsDiffValue++;
                lastKillsDiffShowTime = Time.time;
                killsDiffLabel.Text = "+" + killsDiffValue;
                killsDiffLabel.Enabled = true;
                lastKillsAmount = kills;
            }
        }

        /// <summary>
        /// Each message runs a 3 s cycle. From 0 to 0.4 s the text is invisible at scale 5; from
        /// 0.4 to 0.7 s it fades in while shrinking to 1; from 0.7 to 2.7 s it is solid; from 2.7
        /// to 3 s it fades out while moving by (450, 150). Example: at 0.55 s progress is 0.15,
        /// alpha 0.5, scale 3.
        /// </summary>
        private void UpdateKillMessage()
        {
            var oldKillLifeTime = killMessageLifeTime;
            killMessageLifeTime += Time.deltaTime;

            // Kills counter text is written only here, so it changes only after a kill message
            // reaches 2.5 s. The animator speed grows by 10% on each pulse and is never reset in
            // this code.
            if (killMessageAnimatorPlay)
            {
                killMessageAnimatorPlay = false;

                killsDiffAnimator.SetTrigger("Play");
                killsDiffAnimator.speed *= 1.1f;

                if (lastKillsAmount < 10)
                {
                    // Two leading spaces pad single-digit counts, so 7 shows as "  7".
                    killsCounterLabel.Text = "  " + lastKillsAmount;
                }
                else
                {
                    killsCounterLabel.Text = lastKillsAmount.ToString();
                }

                var oldColor = killsCounterLabel.Color;
                oldColor.a = 0;
                killsCounterLabel.Color = oldColor;
            }

            // At 3 s the next queued name starts a new cycle. With an empty queue the canvas is
            // switched off and the method returns early, while the lifetime keeps growing.
            if (killMessageLifeTime >= 3)
            {
                if (killMessageQueue.Count == 0)
                {
                    killCanvasObject.SetActive(false);
                    return;
                }

                killMessageAnimatorPlay = false;
                killMessageLifeTime = 0;

                killMessageText.Text = LocalizationManager.GetFormat("kill_message", killMessageQueue.Dequeue());
                killMessageText.GameObject.transform.localPosition = killMessageTextOriginPos;
                killCanvasObject.SetActive(true);

                foreach (var animator in killMessageAnimators)
                {
                    animator.SetTrigger("Start");
                }

                foreach (var system in killMessageParticleSystems)
                {
                    system.Play();
                }
            }

            if (killMessageLifeTime <= 0.7f)
            {
                var oldColor = killMessageText.Color;
                var progress = Mathf.Max(killMessageLifeTime - 0.4f, 0);
                oldColor.a = progress / (0.7f - 0.4f);
                killMessageText.Color = oldColor;
                var scale = Mathf.Lerp(5, 1, oldColor.a);
                killMessageText.GameObject.transform.localScale = new Vector3(scale, scale, scale);
            }
            else if (killMessageLifeTime <= 2.7f)
            {
                var oldColor = killMessageText.Color;
                oldColor.a = 1;
                killMessageText.Color = oldColor;
                killMessageText.GameObject.transform.localScale = Vector3.one;

                // Comparing against the previous frame's lifetime sets the flag only on the frame
                // that crosses 2.5 s.
                if (killMessageLifeTime > 2.5f && oldKillLifeTime <= 2.5f)
                {
                    killMessageAnimatorPlay = true;
                }
            }
            else
            {
                var oldColor = killMessageText.Color;
                oldColor.a = 1 - Mathf.InverseLerp(2.7f, 3, killMessageLifeTime);
                killMessageText.Color = oldColor;
                killMessageText.GameObject.transform.localScale = Vector3.one;
                killMessageText.GameObject.transform.localPosition = Vector3.Lerp(killMessageTextOriginPos,
                    killMessageTextOriginPos + new Vector3(450, 150, 0), 1 - oldColor.a);
            }
        }

        internal void ShowKillMessage(string victimName)
        {
            killMessageQueue.Enqueue(victimName);
        }

        /// <summary>
        /// Flips the Seat bit in the avatar's button flags: sets it when clear, clears it when set.
        /// </summary>
        private void ChangeSeatState()
        {
            var localAvatar = gameManager.AvatarManager.LocalAvatar;
            if (localAvatar != null)
            {
                if ((localAvatar.Buttons & Buttons.Seat) == 0)
                {
                    localAvatar.Buttons |= Buttons.Seat;
                }
                else
                {
                    localAvatar.Buttons &= ~Buttons.Seat;
                }
            }
        }

        private void UpdateLocalAvatarInfo(AvatarController localAvatar)
        {
            if (localAvatar == null)
            {
                return;
            }

            // Outside the tutorial, controls switch only when steerJoystick's concealer visibility
            // does not match the vehicle state, so the SetActive calls run on the transition
            // frames.
            if (trackerForHPBar.Target != localAvatar.character.transform)
            {
                trackerForHPBar.Target = localAvatar.character.head;
            }

            if (gameManager.gameMode != GameManager.GameMode.Tutorial)
            {
                if (localAvatar.CurrentState == AvatarController.State.InVehicle)
                {
                    if (!steerJoystick.concealer.IsVisible)
                    {
                        steerJoystick.concealer.Show();
                        brakeButton.gameObject.SetActive(true);
                        throttleButton.gameObject.SetActive(true);
                        moveJoystick.gameObject.SetActive(false);
                        shootJoystick.gameObject.SetActive(false);
                        seatButtonObject.SetActive(false);
                    }
                }
                else
                {
                    // Finishing counts as kneeling too, so it turns off the shoot joystick and,
                    // unlike plain kneeling, also the move joystick and the stats panel.
                    var isKnee = localAvatar.CurrentState == AvatarController.State.Knee ||
                                 localAvatar.CurrentState == AvatarController.State.Finishing;
                    var isFinishing = localAvatar.CurrentState == AvatarController.State.Finishing;

                    if (steerJoystick.concealer.IsVisible)
                    {
                        steerJoystick.concealer.Hide();
                        brakeButton.gameObject.SetActive(false);
                        throttleButton.gameObject.SetActive(false);
                        seatButtonObject.SetActive(true);
                    }

                    // True when the joystick's active state is wrong for the current state;
                    // OnPointerUp runs before deactivation to release any held pointer input.
                    if (shootJoystick.gameObject.activeSelf == isKnee)
                    {
                        shootJoystick.OnPointerUp(new PointerEventData(EventSystem.current));
                        shootJoystick.gameObject.SetActive(!isKnee);
                        seatButtonObject.SetActive(!isKnee);
                        consumables.SetRollButtonEnabled(!isKnee);
                    }

                    if (moveJoystick.gameObject.activeSelf == isFinishing)
                    {
                        moveJoystick.OnPointerUp(new PointerEventData(EventSystem.current));
                        moveJoystick.gameObject.SetActive(!isFinishing);
                    }

                    if (statsBg.gameObject.activeSelf == isFinishing)
                    {
                        statsBg.gameObject.SetActive(!isFinishing);
                        // The minimap is toggled with the stats panel only in Battle mode, since
                        // other modes may have disabled it in the constructor.
                        if (gameManager.gameMode == GameManager.GameMode.Battle)
                        {
                            if (isFinishing)
                            {
                                minimap.Disable();
                            }
                            else
                            {
                                minimap.Enable();
                            }
                        }
                    }

                    // The zone scheme shows only in the two BlueRed zone states, and not during a
                    // finishing move.
                    var zoneState = gameManager.ZoneInfoProcessor.GetZoneInfo().state;
                    zoneSchemeView.Enabled = !isFinishing &&
                                             (zoneState == ZoneState.BlueRedStatic ||
                                              zoneState == ZoneState.BlueRedDynamic);
                }
            }

            // && binds tighter than ||, so the slots hide when the state is none of the five
            // listed, or whenever the map is open.
            var weaponSlotsHidden =
                localAvatar.CurrentState != AvatarController.State.Foot &&
                localAvatar.CurrentState != AvatarController.State.UsingConsumable &&
                localAvatar.CurrentState != AvatarController.State.Stunned &&
                localAvatar.CurrentState != AvatarController.State.Dash &&
                localAvatar.CurrentState != AvatarController.State.Gush ||
                map.Enabled;
            WeaponSlotsHidden = weaponSlotsHidden;

            if (weaponSlotsHidden || map.Enabled)
            {
                consumables.Hide();
            }
            else
            {
                consumables.Show();
            }

            // The local HP bar is hidden on foot and while finishing, and shown in all other
            // states.
            PlayerHPProgressbarHidden = localAvatar.CurrentState == AvatarController.State.Foot ||
                                        localAvatar.CurrentState == AvatarController.State.Finishing;

            VehicleHPProgressbarHidden = localAvatar.CurrentState != AvatarController.State.InVehicle;

            UpdateVehicleProgressbar(localAvatar);

            playerHPProgressBar.size = localAvatar.HealthRelative;
            armorProgressBar.size = localAvatar.ArmorRelative;
            damageIndicator.Update(localAvatar);
            armorProgressBar.gameObject.SetActive(localAvatar.Armor > 0);
        }

        /// <summary>
        /// Example: 75 health of 200 gives 37.5%; the float cast keeps the division fractional. A
        /// vehicle id that GetVehicle cannot resolve leaves the bar unchanged.
        /// </summary>
        private void UpdateVehicleProgressbar(AvatarController localAvatar)
        {
            if (VehicleHPProgressbarHidden)
            {
                return;
            }

            var vehicle = gameManager.VehicleManager.GetVehicle(localAvatar.VehicleId);
            if (vehicle != null)
            {
                vehicleHPProgressBar.SetFillerSizeAsPercentage(((float) vehicle.health / vehicle.MaxHealth) * 100);
            }
        }

        /// <summary>
        /// Alpha rises 4 per second and falls 0.5 per second, so the crosshair appears within 0.25
        /// s and fades over 2 s. aimImage is always forced transparent, and aimImage2 takes its RGB
        /// with the computed alpha.
        /// </summary>
        private void UpdateAim(AvatarController localAvatar)
        {
            float aimAlpha = Mathf.Max(aimImage.color.a, aimImage2.color.a);

            if (aimEnabled)
                aimAlpha += Time.deltaTime * 4;
            else
                aimAlpha -= Time.deltaTime * 0.5f;

            aimAlpha = Mathf.Clamp01(aimAlpha);
            aimImage.color = new Color(aimImage.color.r, aimImage.color.g, aimImage.color.b, 0);
            aimImage2.color = new Color(aimImage.color.r, aimImage.color.g, aimImage.color.b, aimAlpha);

            aimImage.transform.position = aimPosition;
            aimImage2.transform.position = aimPosition;

            if (localAvatar != null)
            {
                // Recoil enlarges the crosshair only above 2. Example: a default width of 40 and
                // recoil 3 give max(40, 60) = 60.
                var size = Mathf.Max(aimImageDefaultWidth, localAvatar.recoilController.Recoil * aimImageDefaultWidth * 0.5f);

                if (aimImage.rectTransform.rect.width != size)
                {
                    aimImage.rectTransform.sizeDelta = new Vector2(size, size);
                }
                aimImage2.rectTransform.sizeDelta = new Vector2(size, aimImageDefaultWidth * 1.3f);
                // Clearing aimEnabled here takes effect on the next call, since this call's alpha
                // is already set.
                if (localAvatar.CurrentState != AvatarController.State.Foot ||
                    localAvatar.CurWeaponType != AvatarController.WeaponType.Shoot)
                {
                    aimEnabled = false;
                }
            }
        }

        /// <summary>
        /// Reload runs only on foot with a primary weapon equipped (a negative id means none) and
        /// more than one unit of that weapon's base item in the inventory.
        /// </summary>
        private void OnReloadWeaponButton()
        {
            var localAvatar = gameManager.AvatarManager.LocalAvatar;
            if (localAvatar == null || localAvatar.CurrentState != AvatarController.State.Foot)
            {
                return;
            }

            var primaryItemId = localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            if (primaryItemId < 0)
            {
                return;
            }

            var primaryBaseItemId = Settings.Instance.itemSettings.Items[primaryItemId].baseItem;
            if (localAvatar.Inventory.ContainsKey(primaryBaseItemId) && localAvatar.Inventory[primaryBaseItemId] > 1)
            {
                localAvatar.ReloadWeapon();
            }
        }

        /// <summary>
        /// idx is shared by avatars and mines, so both draw from the one bar pool; markIdx counts
        /// death markers. Other avatars that are visible and neither on foot nor finishing get a
        /// bar, and pool entries past the last used index are deactivated afterwards.
        /// </summary>
        private void UpdateEnemiesProgressbars()
        {
            int idx = 0;
            int markIdx = 0;

            for (int i = 0; i < gameManager.AvatarManager.avatars.Count; i++)
            {
                var avatar = gameManager.AvatarManager.avatars[i];

                if (avatar.isLocalAvatar)
                    continue;

                if (!avatar.character.IsVisibleForCameras)
                    continue;

                if (avatar.CurrentState == AvatarController.State.Foot ||
                    avatar.CurrentState == AvatarController.State.Finishing)
                    continue;

                var item = GetHPProgressbar(idx++);

                if (!item.scrollbar.gameObject.activeSelf)
                {
                    item.scrollbar.gameObject.SetActive(true);
                }

                item.scrollbar.size = avatar.HealthRelative;

                item.image.color = Color.red;

                // Dividing by scaleFactor turns screen pixels into canvas units before the offset
                // from Settings is added.
                var screenPoint = Camera.main.WorldToScreenPoint(avatar.character.head.position) / canvas.scaleFactor;

                ((RectTransform) item.scrollbar.transform).anchoredPosition =
                    new Vector2(screenPoint.x, screenPoint.y) + Settings.Instance.playerHpProgressbarOffset;

                if (gameManager.AvatarManager.LocalAvatar != null &&
                    gameManager.AvatarManager.LocalAvatar.markedAvatars.Contains(avatar.id))
                {
                    var deathMarker = GetDeathMarker(markIdx);
                    markIdx++;

                    ((RectTransform) deathMarker).anchoredPosition =
                        new Vector2(screenPoint.x, screenPoint.y) + Settings.Instance.deathMarkerOffset;
                }
            }

            for (int i = 0; i < gameManager.mineManager.mines.Count; i++)
            {
                var mine = gameManager.mineManager.mines[i];
                // Only turret-state mines visible in fog get a bar: green for the local avatar's
                // own mine, red for others. The fill is health / 50, so 25 health shows half a
                // bar.
                if (mine.state == MineManager.MineState.Turret && mine.visibleInFog)
                {
                    var item = GetHPProgressbar(idx++);

                    if (mine.peer == gameManager.AvatarManager.LocalAvatarId)
                    {
                        item.image.color = Color.green;
                    }
                    else
                    {
                        item.image.color = Color.red;
                    }

                    if (!item.scrollbar.gameObject.activeSelf)
                    {
                        item.scrollbar.gameObject.SetActive(true);
                    }

                    item.scrollbar.size = mine.health / 50f;

                    var screenPoint = Camera.main.WorldToScreenPoint(mine.transform.position + new Vector3(0, 1, 0)) /
                                      canvas.scaleFactor;

                    ((RectTransform) item.scrollbar.transform).anchoredPosition =
                        new Vector2(screenPoint.x, screenPoint.y) + Settings.Instance.playerHpProgressbarOffset;
                }
            }

            for (int i = idx; i < progressbarsPool.Count; i++)
            {
                if (progressbarsPool[i].scrollbar.gameObject.activeSelf)
                {
                    progressbarsPool[i].scrollbar.gameObject.SetActive(false);
                }
            }

            for (int i = markIdx; i < deathMarkerPool.Count; i++)
            {
                if (deathMarkerPool[i].gameObject.activeSelf)
                {
                    deathMarkerPool[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Clones the local HP bar until the pool reaches idx. Each clone takes the original's
        /// sibling index, which pushes the original one place up, so clones draw beneath it.
        /// Callers activate the returned bar.
        /// </summary>
        private ProgressBar GetHPProgressbar(int idx)
        {
            while (progressbarsPool.Count <= idx)
            {
                var scrollbar = Object.Instantiate(playerHPProgressBar, canvas.transform, false);
                scrollbar.transform.SetSiblingIndex(playerHPProgressBar.transform.GetSiblingIndex());
                scrollbar.transform.Find("ArmorProgressbar").gameObject.SetActive(false);
                var image = scrollbar.handleRect.GetComponent<Image>();
                image.color = Color.red;
                progressbarsPool.Add(new ProgressBar {scrollbar = scrollbar, image = image});
            }

            return progressbarsPool[idx];
        }

        /// <summary>
        /// New markers go first among the canvas children, so they draw behind everything else;
        /// unlike GetHPProgressbar, this also activates the marker it returns.
        /// </summary>
        private Transform GetDeathMarker(int idx)
        {
            while (deathMarkerPool.Count <= idx)
            {
                var deathMarker = Object.Instantiate(Resources.Load<Transform>("Prefabs/DeathMarker"), canvas.transform,
                    false);
                deathMarker.SetAsFirstSibling();
                deathMarkerPool.Add(deathMarker);
            }

            var item = deathMarkerPool[idx];
            item.gameObject.SetActive(true);
            return item;
        }

        internal enum NotificationType
        {
            Default,
            Chest,
            FirstWeaponPickedUp,
            SecondWeaponPickedUp,
            GrenadePickedUp,
            MedkitPickedUp,
            MinePickedUp,
            EnemyDetected,
            ZoneDetected,
		    ZoneMoved,
		    ZoneMoveComplete,
            Airdrop
        }

        /// <summary>
        /// Keeps the handle image alongside its scrollbar, so the bar colour can be set each frame
        /// without a component lookup.
        /// </summary>
        private class ProgressBar
        {
            internal Scrollbar scrollbar;
            internal Image image;
        }
    }
}
