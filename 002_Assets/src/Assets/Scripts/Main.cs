/*
 * Keeps the program's global state in statics and switches between the main menu, a match and the
 * tutorial by loading scenes. InitNetworkInterfaces must supply the network interfaces before
 * Update can build the menu or a multiplayer match. LoadScene stops the current manager and
 * refuses further loads until the sceneLoaded callback clears loadingScene. Each frame, Update
 * builds the manager that fits the active scene, then gives a game manager one queued loading step
 * per frame before its own Update and LateUpdate run.
 */
using System.Net;
using Client.Analytics;
using Client.Game;
using Client.MainMenu;
using Client.Network.Game;
using Client.Network.Lobby;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Корень программы: получает сетевые интерфейсы, запускает меню или игру и переключает их.
/// </summary>
public class Main : MonoBehaviour
{
    public enum GameType
    {
        Multiplayer,
        BalanceTest,
        Tutorial,
    }

    /// <summary>
    /// Адрес списка прокси (настройка: эта машина).
    /// </summary>
    public static string proxyListCheckerUrl = "http://127.0.0.1:10000/proxies/";

    /// <summary>
    /// Адрес прокси реального времени (настройка: эта машина).
    /// </summary>
    public static IPAddress currentRealtimeProxyIp = IPAddress.Loopback;

    /// <summary>
    /// Стек на сервере состояния; пусто - проверка состояния не нужна.
    /// </summary>
    public static string StateServerStack { get; private set; }

    /// <summary>
    /// Результат проверки последнего матча.
    /// </summary>
    public static Client.BalanceServices.MatchValidationStatus MatchValidationStatus { get; private set; }

    public const string MainMenuScene = "MainMenu";
    public const string GameScene = "Game";
    public const string TutorialScene = "Tutorial";

    /// <summary>
    /// Null until InitNetworkInterfaces is called; while it is null, Update builds no menu manager.
    /// </summary>
    static ILobbyNetwork lobbyNetwork;
    static IGameNetwork gameNetwork;
    static MainMenuManager mainMenuManager;
    static GameManager gameManager;
    /// <summary>
    /// Set by LoadGame and read by Update when the manager for the loaded scene is built.
    /// </summary>
    static GameType gameType;
    /// <summary>
    /// The scene name that was requested but has not loaded yet. While it is non-null, new loads
    /// are refused and no manager is built.
    /// </summary>
    static string loadingScene;

    public static void InitNetworkInterfaces(ILobbyNetwork lobby, IGameNetwork game, string stateServerStack)
    {
        lobbyNetwork = lobby;
        gameNetwork = game;
        StateServerStack = stateServerStack;
    }

    public static void HandleLog(string condition, string stackTrace, LogType type)
    {
        Debug.Log(type + ": " + condition + "\n" + stackTrace);
    }

    /// <summary>
    /// The menu; the first game (the tutorial) until it is finished.
    /// </summary>
    public static void LoadMainMenu()
    {
        // GetInt gives 0 for a missing key, so a fresh install starts with the tutorial until
        // tutorial_state holds a non-zero value.
        if (PlayerPrefs.GetInt("tutorial_state") == 0)
            LoadGame(GameType.Tutorial);
        else
            LoadScene(MainMenuScene);
    }

    public static void LoadGame(GameType gameType)
    {
        Main.gameType = gameType;
        // BalanceTest and Multiplayer share the Game scene; Update tells them apart by gameType.
        LoadScene(gameType == GameType.Tutorial ? TutorialScene : GameScene);
    }

    public static void ConnectToGamesparksRT()
    {
        // Any status other than Disconnected makes this call do nothing.
        if (gameNetwork.GameNetworkStatus == GameNetworkStatus.Disconnected)
            gameNetwork.Connect(lobbyNetwork.MatchInfo);
    }

    public static void SendAnalyticsEventGlobal(AnalyticsData data)
    {
        lobbyNetwork.SendAnalyticsEvent(data);
    }

    static void LoadScene(string scene)
    {
        // A second request made while a load is pending is dropped. For example, LoadMainMenu
        // called during a LoadGame has no effect.
        if (loadingScene != null)
            return;
        loadingScene = scene;
        // The managers are stopped and cleared before the load, so Update cannot go on driving
        // them once the next scene is up.
        mainMenuManager?.Stop();
        mainMenuManager = null;
        gameManager?.Stop();
        gameManager = null;
        SceneManager.LoadScene(scene);
    }

    void Awake()
    {
        // The statics outlive this object, so a new Main starts with no pending load and no menu
        // manager.
        loadingScene = null;
        mainMenuManager = null;
        // Keeping this object across scene loads lets Update keep running and lets OnSceneLoaded
        // clear loadingScene.
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        // sceneLoaded is a static event, so unsubscribing keeps a destroyed Main from being
        // called.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The load is done: Update may now build the manager for the new scene, and new loads are
        // accepted again.
        loadingScene = null;
    }

    void Update()
    {
        if (mainMenuManager == null && lobbyNetwork != null && loadingScene == null && SceneManager.GetActiveScene().name == MainMenuScene)
            mainMenuManager = new MainMenuManager(lobbyNetwork);
        mainMenuManager?.Update();

        // The match: its loading steps one a frame, then its frames.
        if (gameManager == null && loadingScene == null && SceneManager.GetActiveScene().name == GameScene)
            gameManager = gameType == GameType.Multiplayer ? new MultiplayerGameManager(gameNetwork, lobbyNetwork.MatchInfo) : new GameManager(GameManager.GameMode.BalanceTest);
        // Checking gameType means the tutorial manager is made only after LoadGame(Tutorial).
        if (gameManager == null && gameType == GameType.Tutorial && loadingScene == null && SceneManager.GetActiveScene().name == TutorialScene)
            gameManager = new GameManager(GameManager.GameMode.Tutorial);
        if (gameManager == null)
            return;
        // Example: with three queued steps, frames 1 to 3 each run one step and skip the manager's
        // Update; its Update first runs on frame 4.
        if (gameManager.LoadingSteps.Count > 0)
            gameManager.LoadingSteps.Dequeue()(gameManager);
        else
            gameManager.Update();
    }

    void LateUpdate()
    {
        // This is skipped while loading steps remain. On the frame that runs the last step,
        // though, LateUpdate already runs, before the manager's first Update.
        if (gameManager != null && gameManager.LoadingSteps.Count == 0)
            gameManager.LateUpdate();
    }
}
