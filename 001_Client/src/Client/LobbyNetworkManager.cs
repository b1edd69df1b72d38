/*
 * Watches the lobby connection each frame and shows a connection overlay until the client is
 * connected and the server state has been validated. Update is meant to be called every frame.
 * While not connected it downloads a state document for Main.StateServerStack over HTTP, checks it
 * for an app version mismatch and the stack's status, and then counts unscaled time to choose
 * between a progress message and an error with a button. The static ServerStateIsValid flag
 * carries the state check across instances, and CreateWindow and DestroyWindow build and tear down
 * the overlay lazily. The requiredUpdate and waitStackRecheck flags freeze Update until the button
 * or nothing clears them.
 */
using Client.Network;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Client
{
    namespace MainMenu
    {
        internal class LobbyNetworkManager
        {
            private readonly Network.Lobby.ILobbyNetwork lobbyNetwork;

            /// <summary>
            /// Starts true and is cleared only once the network reports an authorized connection,
            /// so progress text goes to the plain state label before the first authorization and
            /// into the window afterwards.
            /// </summary>
            private bool wasNotAuthorized = true;

            /// <summary>
            /// Once set, nothing here clears it, so Update stays a no-op and the overlay stays up
            /// for this instance's lifetime, leaving only the store button.
            /// </summary>
            private bool requiredUpdate = false;
            /// <summary>
            /// Set when the stack reports a non-normal status; ButtonClick clears it, which lets
            /// Update issue a fresh state request because the previous operation was already
            /// disposed.
            /// </summary>
            private bool waitStackRecheck = false;

            /// <summary>
            /// Holds the in-flight state request across frames; null means no request is pending,
            /// so the next Update starts a new one.
            /// </summary>
            private UnityWebRequestAsyncOperation stateDownloadAsyncOperation = null;

            /// <summary>
            /// When true the overlay appears at once instead of after the 4 second grace period; it
            /// is set after a successful connection or a button press so a later drop is shown
            /// immediately.
            /// </summary>
            private bool disableDelayOnFirstMessage = false;

            /// <summary>
            /// Static, so a validated state survives a new manager instance; with an empty stack
            /// name there is nothing to check and it is treated as valid.
            /// </summary>
            internal static bool ServerStateIsValid { get; private set; }

            private Text stateText;
            private GameObject errorCanvasObject;
            private GameObject errorWindowObject;
            private Text errorWindowText;
            private Text errorWindowText2;
            private GameObject buttonObject;

            /// <summary>
            /// Seconds spent without a valid connection, used to pick between no overlay, progress
            /// text and the error window.
            /// </summary>
            private float disconnectTimeElapsed = 0f;

            internal LobbyNetworkManager(Network.Lobby.ILobbyNetwork lobbyNetwork)
            {
                this.lobbyNetwork = lobbyNetwork;

                if (string.IsNullOrEmpty(Main.StateServerStack))
                {
                    ServerStateIsValid = true;
                }
            }

            /// <summary>
            /// Forces the state to be downloaded again on the next disconnected Update, unless no
            /// stack is configured, in which case validity stays untouched.
            /// </summary>
            internal void ResetReceivedServerState()
            {
                if (string.IsNullOrEmpty(Main.StateServerStack))
                {
                    return;
                }

                ServerStateIsValid = false;
                disableDelayOnFirstMessage = false;
            }

            internal void Update()
            {
                // A pending update or stack recheck freezes all further checks so the shown
                // message is not overwritten.
                if (requiredUpdate || waitStackRecheck)
                {
                    return;
                }

                // Both a live connection and a validated state are needed to hide the overlay; a
                // connection alone still runs the state check below.
                if (lobbyNetwork.NetworkStatus == Network.Lobby.LobbyNetworkStatus.Connected && ServerStateIsValid)
                {
                    disableDelayOnFirstMessage = true;

                    if (lobbyNetwork.IsAuthorized)
                    {
                        wasNotAuthorized = false;
                    }

                    DestroyWindow();
                    return;
                }
                else
                {
                    // With no network at all the timer is held at zero, so the 4 and 30 second
                    // thresholds only start counting once the device is reachable again.
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        disconnectTimeElapsed = 0f;

                        CreateWindow();
                        errorWindowText.text = LocalizationManager.GetLocalizedValue("networkConnectionNotReachable");
                        errorWindowText2.text = "";
                        stateText.text = "";
                        buttonObject.SetActive(false);

                        disableDelayOnFirstMessage = false;

                        return;
                    }

                    // The state request is polled, not awaited: one frame starts it, later frames
                    // check isDone, and a failed request is dropped so the following frame
                    // retries.
                    if (!ServerStateIsValid)
                    {
                        if (stateDownloadAsyncOperation == null)
                        {
                            // The 5 second timeout bounds each attempt, so a stalled request is
                            // replaced with a new one rather than blocking the check.
                            var webRequest = UnityWebRequest.Get($"http://state.game-server.example:10000/{Main.StateServerStack}/state/");
                            webRequest.timeout = 5;
                            stateDownloadAsyncOperation = webRequest.SendWebRequest();
                        }
                        else if (stateDownloadAsyncOperation.isDone)
                        {
                            if (stateDownloadAsyncOperation.webRequest.isHttpError || stateDownloadAsyncOperation.webRequest.isNetworkError)
                            {
                                stateDownloadAsyncOperation.webRequest.Dispose();
                                stateDownloadAsyncOperation = null;
                            }
                            else
                            {
                                var stateJson = stateDownloadAsyncOperation.webRequest.downloadHandler.text;

                                stateDownloadAsyncOperation.webRequest.Dispose();
                                stateDownloadAsyncOperation = null;

                                // JsonUtility fills the public version and status fields of State
                                // by name.
                                var state = JsonUtility.FromJson<State>(stateJson);

                                // Any difference counts, not only an older version: for example,
                                // "1.2" against "1.3" or "1.3" against "1.2" both block the
                                // client.
                                if (Application.version != state.version)
                                {
                                    CreateWindow();
                                    errorWindowObject.SetActive(true);
                                    errorWindowText2.text = LocalizationManager.GetLocalizedValue("requiredUpdate");
                                    errorWindowText.text = "";
                                    stateText.text = "";
                                    buttonObject.SetActive(true);
                                    buttonObject.transform.GetComponentInChildren<Text>().text = LocalizationManager.GetLocalizedValue("updateButton");
                                    requiredUpdate = true;
                                    return;
                                }
                                else if (state.status != State.StackStatus.Normal)
                                {
                                    CreateWindow();
                                    errorWindowObject.SetActive(true);
                                    // The message key is built from the status name, such as
                                    // "stackStatusCrash" for Crash; a numeric value outside the
                                    // enum maps to "stackStatusUnknown".
                                    errorWindowText2.text = LocalizationManager.GetLocalizedValue($"stackStatus{(System.Enum.IsDefined(typeof(State.StackStatus), state.status) ? state.status.ToString() : "Unknown")}");
                                    errorWindowText.text = "";
                                    stateText.text = "";
                                    buttonObject.SetActive(true);

                                    waitStackRecheck = true;

                                    return;
                                }
                                else
                                {
                                    // Validity is set only here, after both the version and status
                                    // checks pass, so the connection branch above can hide the
                                    // overlay once the network connects.
                                    ServerStateIsValid = true;
                                }
                            }
                        }
                    }

                    // Each frame adds at most 0.1 seconds, so a 2 second hitch advances the timer
                    // by only 0.1; at 60 frames per second the 4 second threshold takes about 240
                    // frames.
                    disconnectTimeElapsed += Mathf.Min(Time.unscaledDeltaTime, 0.1f);

                    if (disableDelayOnFirstMessage || disconnectTimeElapsed > 4f)
                    {
                        CreateWindow();

                        // After 30 seconds the progress text is replaced by an error and the
                        // button, with the message naming the first failing layer: internet, then
                        // state server, then game server.
                        if (disconnectTimeElapsed > 30f)
                        {
                            errorWindowObject.SetActive(true);
                            buttonObject.SetActive(true);
                            stateText.text = "";
                            errorWindowText.text = "";

                            string localizationKey;
                            if (!ExternalServiceAvailableChecker.IsAvailable)
                            {
                                localizationKey = "internetNotReachable";
                            }
                            else if (!ServerStateIsValid)
                            {
                                localizationKey = "stateServerNotReachable";
                            }
                            else
                            {
                                localizationKey = "serverNotReachable";
                            }
                            errorWindowText2.text = LocalizationManager.GetLocalizedValue(localizationKey);

                        }
                        else
                        {
                            buttonObject.SetActive(false);
                            errorWindowText2.text = "";

                            string localizationKey;
                            if (!ExternalServiceAvailableChecker.IsAvailable)
                            {
                                localizationKey = "connectingToInternet";
                            }
                            else if (!ServerStateIsValid)
                            {
                                localizationKey = "receivingServerState";
                            }
                            else
                            {
                                localizationKey = "connectingToServer";
                            }
                            // The elapsed time is truncated to whole seconds for the formatted
                            // text, so 7.9 seconds shows as 7.
                            string localizedText = LocalizationManager.GetFormat(localizationKey, (int)disconnectTimeElapsed);

                            if (wasNotAuthorized)
                            {
                                errorWindowObject.SetActive(false);
                                stateText.text = localizedText;
                            }
                            else
                            {
                                errorWindowObject.SetActive(true);
                                errorWindowText.text = localizedText;
                                stateText.text = "";
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Builds the overlay only once per lifetime of errorCanvasObject and caches its text
            /// and button references; later calls return at once, so callers may call it every
            /// frame.
            /// </summary>
            private void CreateWindow()
            {
                if (errorCanvasObject == null)
                {
                    errorCanvasObject = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/LobbyConnectionCanvas"));
                    stateText = errorCanvasObject.transform.Find<Text>("StateText");
                    errorWindowObject = errorCanvasObject.transform.Find("Window").gameObject;
                    errorWindowText = errorWindowObject.transform.Find<Text>("Border/Text");
                    errorWindowText2 = errorWindowObject.transform.Find<Text>("Border/Text2");
                    buttonObject = errorWindowObject.transform.Find("Border/ReconnectButton").gameObject;
                    buttonObject.GetComponent<Button>().onClick.AddListener(ButtonClick);
                }
            }

            /// <summary>
            /// In update mode the button opens the store page for this app; otherwise it acts as
            /// reconnect, restarting the timer and showing the next message at once.
            /// </summary>
            private void ButtonClick()
            {
                if (requiredUpdate)
                {
                    Application.OpenURL("market://details?id=" + Application.identifier);
                }
                else
                {
                    if (waitStackRecheck)
                    {
                        waitStackRecheck = false;
                    }
                    disconnectTimeElapsed = 0f;
                    disableDelayOnFirstMessage = true;
                }
            }

            /// <summary>
            /// Releases the overlay and its cached references so the next CreateWindow instantiates
            /// a new one, and resets the timer so a later disconnect starts from zero.
            /// </summary>
            private void DestroyWindow()
            {
                if (errorCanvasObject != null)
                {
                    Object.Destroy(errorCanvasObject);
                    errorCanvasObject = null;
                    stateText = null;
                    errorWindowText = null;
                    errorWindowText2 = null;
                    buttonObject = null;
                    disconnectTimeElapsed = 0f;
                }
            }

            /// <summary>
            /// Resets the timer even when no overlay exists, which DestroyWindow alone would skip.
            /// </summary>
            internal void HideWindow()
            {
                disconnectTimeElapsed = 0f;
                DestroyWindow();
            }

            /// <summary>
            /// Field names must match the JSON keys exactly, since JsonUtility binds by field name;
            /// the status is read as the enum's numeric value.
            /// </summary>
            private class State
            {
                public enum StackStatus
                {
                    Normal,
                    PlannedWork,
                    Crash
                }

                public string version;
                public StackStatus status;
            }
        }
    }
}
