using System;
using System.Collections.Generic;
using Client.Analytics;
using UnityEngine;

namespace Client.Network.Game
{
    /// <summary>
    /// Предоставляет интерфейс для взаимодействия с сетью игрового уровня.
    /// </summary>
    public interface IGameNetwork
    {
        /// <summary>
        /// Статуст подключения к сети
        /// </summary>
        GameNetworkStatus GameNetworkStatus { get; }
        /// <summary>
        /// Пинг
        /// </summary>
        int Ping { get; }
        /// <summary>
        /// Время последнего пинга
        /// </summary>
        float LastReceivePongTime { get; }
        /// <summary>
        /// Список игроков
        /// </summary>
        PlayerInfo[] MatchPlayers { get; }
        /// <summary>
        /// ID локального игрока.
        /// </summary>
        int LocalPlayer { get; }

        /// <summary>
        /// Подключиться к сессии хоста
        /// </summary>
        /// <param name="data">Данные о матче</param>
        void Connect(MatchInfo data);

        /// <summary>
        /// Отключиться от сессии
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Создает исходящий пакет заданного типа для передачи всем удаленным игрокам.
        /// </summary>
        /// <param name="kind">Тип пакета.</param>
        /// <param name="deliveryIntent">Способ доставки пакетов.</param>
        /// <param name="sendAll">Отправлять всем или только тем, у кого удаленный ID больше чем у отправителя</param>
        /// <returns>Исходящий пакет.</returns>
        IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, bool sendAll = false);

        /// <summary>
        /// Создает исходящий пакет заданного типа для передачи только указанным игрокам.
        /// </summary>
        /// <param name="kind">Тип пакета.</param>
        /// <param name="deliveryIntent">Способ доставки пакетов.</param>
        /// <param name="targetPeers">Целевые ID игроков.</param>
        /// <returns>Исходящий пакет.</returns>
        IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, int[] targetPeers);

        /// <summary>
        /// Устанавливает обработчик для входящих пакетов указанного типа.
        /// </summary>
        /// <param name="kind">Тип пакета, которого должен обработать обработчик.</param>
        /// <param name="handler">Обработчик.</param>
        void SetHandler(PacketKind kind, Action<IIncomingPacket> handler);

        /// <summary>
        /// Устанавливает обработчики для получения входящих сетевых событий: подключения и отключения игроков.
        /// </summary>
        /// <param name="onConnect">Обработчик уведомлений о новых подключенных игроках.</param>
        /// <param name="onDisconnect">Обработчик уведомлений об отключившихся игроках (Идентификатор сетевого игрока).</param>
        void SetPlayersHandlers(Action<PlayerInfo> onConnect, Action<int> onDisconnect);

        /// <summary>
        /// Удаляет все ранее установленные обработчики входящих пакетов и сообщений о подключении или отключении игроков.
        /// </summary>
        void ClearHandlers();

        /// <summary>
        /// Отправляет игровое событие аналитики.
        /// </summary>
        /// <param name="gameEvent">Data for game event.</param>
        void SendAnalyticsEvent(AnalyticsData gameEvent);

        /// <summary>
        /// Устанавливает данные пользователя для аналитики.
        /// </summary>
        /// <param name="data">User data fpr event.</param>
        void SetAnalyticsUserData(Dictionary<string, object> data);

        /// <summary>
        /// Инкрементирует данные пользователя для аналитики.
        /// </summary>
        /// <param name="data">User data fpr event.</param>
        void IncAnalyticsUserData(Dictionary<string, object> data);
    }
}
