using System.Net;
using Client.Network.Game;
using Client.Network.Lobby;
using UnityEngine;

/// <summary>
/// Корень программы: получает сетевые интерфейсы и держит настройки адресов.
/// </summary>
public class Main : MonoBehaviour
{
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

    static ILobbyNetwork lobbyNetwork;
    static IGameNetwork gameNetwork;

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
}
