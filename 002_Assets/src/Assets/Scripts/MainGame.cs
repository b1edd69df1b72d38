using Client.Game;
using UnityEngine.SceneManagement;

/// <summary>
/// The match's part of the program's root: the game scene runs a GameManager (a multiplayer match over the game
/// network, or a balance test); the tutorial scene runs the tutorial's.
/// </summary>
public partial class Main
{
    static GameManager gameManager;

    static partial void StopGame()
    {
        gameManager?.Stop();
        gameManager = null;
    }

    // The match: its loading steps one a frame, then its frames.
    partial void UpdateGame()
    {
        if (gameManager == null && loadingScene == null && SceneManager.GetActiveScene().name == GameScene)
            gameManager = gameType == GameType.Multiplayer ? new MultiplayerGameManager(gameNetwork, lobbyNetwork.MatchInfo) : new GameManager(GameManager.GameMode.BalanceTest);
        if (gameManager == null && gameType == GameType.Tutorial && loadingScene == null && SceneManager.GetActiveScene().name == TutorialScene)
            gameManager = new GameManager(GameManager.GameMode.Tutorial);
        if (gameManager == null)
            return;
        if (gameManager.LoadingSteps.Count > 0)
            gameManager.LoadingSteps.Dequeue()(gameManager);
        else
            gameManager.Update();
    }

    void LateUpdate()
    {
        if (gameManager != null && gameManager.LoadingSteps.Count == 0)
            gameManager.LateUpdate();
    }
}
