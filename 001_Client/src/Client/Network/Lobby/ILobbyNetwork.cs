using System;
using System.Collections.Generic;
using Client.Analytics;
using Client.Game;
using Client.Lobby;
using Client.Network.Responses.Lobby;

namespace Client.Network.Lobby
{
    /// <summary>
    /// Предоставляет интерфейс для взаимодействия с сетью лобби
    /// </summary>
    public interface ILobbyNetwork
    {
        /// <summary>
        /// Статус подключения к сети
        /// </summary>
        LobbyNetworkStatus NetworkStatus { get; }

        /// <summary>
        /// Авторизован ли игрок на сервере.
        /// </summary>
        bool IsAuthorized { get; }

        /// <summary>
        /// Статус запроса профиля.
        /// </summary>
        RequestingProfileStatus RequestingProfileStatus { get; }

        /// <summary>
        /// Статус посика матча.
        /// </summary>
        MatchMakingStatus MatchMakingStatus { get; }

        /// <summary>
        /// Информация о матче.
        /// </summary>
        MatchInfo MatchInfo { get; }

        /// <summary>
        /// Профиль локального игрока.
        /// </summary>
        Profile LocalProfile { get; }

        /// <summary>
        /// Общие новости
        /// </summary>
        string[] GeneralNewsfeed { get; }

        /// <summary>
        /// Результат матча.
        /// </summary>
        MatchResultInfo MatchResultInfo { get; }

        /// <summary>
        /// Сбросить состояние MatchMakingStatus на Inactive
        /// </summary>
        void ResetMatchMakingStatus();

        //Profile Requests

        /// <summary>
        /// Отправить запрос на вход в лобби с гостевой учетной записи.
        /// </summary>
        /// <param name="callback">Вызов обратного обработчика, когда ответ прибудет.</param>
        void LoginGuest(Action<LoginResponse> callback);

        /// <summary>
        /// Отправить запрос для входа в лобби с помощью аутентификации аккаунта
        /// </summary>
        /// <param name="name">Атуенция: имя аккаунта</param>
        /// <param name="password">Аутенция: пароль</param>
        /// <param name="callback">Вызов обратного обработчика, когда ответ прибудет.</param>
        void Login(string name, string password, Action<LoginResponse> callback);

        /// <summary>
        /// Отправить запрос для входа в лобби с помощью аутентификации контакта ВК.
        /// </summary>
        /// <param name="vkAccessToken">Access token vk user.</param>
        /// <param name="callback">Вызов обратного обработчика, когда ответ прибудет.</param>
        void LoginVk(string vkAccessToken, Action<LoginResponse> callback);

        /// <summary>
        /// Отправить запрос на выход из профиля игры
        /// </summary>
        void Logout();

        /// <summary>
        /// Запрос на обновление профиля игры.
        /// </summary>
        void UpdateProfile();

        /// <summary>
        /// Запрос на получение информации о еженедельном ивенте
        /// </summary>
        void UpdateWeeklyEventInfo();

        /// <summary>
        /// Отправляет поиск матча для игрового профиля с задаваемым режимом матча
        /// </summary>
        /// <param name="matchType">Тип матча.</param>
        void StartMatchMaking(string matchType);

        /// <summary>
        /// Отменить матч
        /// </summary>
        /// <param name="matchType">Тип матча.</param>
        void CancelMatchMaking(string matchType);

        /// <summary>
        /// Отправить игровое событие аналитики.
        /// </summary>
        /// <param name="gameEvent">Data for game event.</param>
        void SendAnalyticsEvent(AnalyticsData gameEvent);

        /// <summary>
        /// Set user data for analytics.
        /// </summary>
        /// <param name="data">User data for event.</param>
        void SetAnalyticsUserData(Dictionary<string, object> data);

        /// <summary>
        /// Инкремент данные пользователя для аналитики.
        /// </summary>
        /// <param name="data">User data for event.</param>
        void IncAnalyticsUserData(Dictionary<string, object> data);

        /// <summary>
        /// Привязать Vk аккаунт.
        /// </summary>
        /// <param name="vkAccessToken">Access token vk oauth2.0.</param>
        /// <param name="linkAccountMode">Флаг привязки вк-аккаунта.</param>
        /// <param name="callback">Callback.</param>
        void LinkVkAccountRequest(string vkAccessToken, LinkAccountMode linkAccountMode, Action<LinkAccountResponse> callback);

        /// <summary>
        /// Запрос статистики игрока.
        /// </summary>
        /// <param name="callback">Callback.</param>
        void PlayerStatsRequest(Action<PlayerStatsResponse> callback);

        /// <summary>
        /// Записаться на еженедельный ивент.
        /// </summary>
        /// <param name="callback">Callback.</param>
        void WeeklyEventSignUpRequest(Action<WeeklyEventSignUpResponse> callback);

        /// <summary>
        /// Получение награды за ивент.
        /// </summary>
        /// <param name="callback">Callback.</param>
        void GetWeeklyEventRewardRequest(Action<GetWeeklyEventRewardResponse> callback);

        /// <summary>
        /// Запрос на выбор игроком типа персонажа.
        /// </summary>
        /// <param name="characterType">Выбранный тип персонажа.</param>
        /// <param name="callback">Callback.</param>
        void SelectCharacterTypeRequest(CharacterType characterType, Action<SelectCharacterTypeResponse> callback);

        /// <summary>
        /// Запрос на открытие сундука.
        /// </summary>
        /// <param name="slot">Слот сундука.</param>
        /// <param name="forcibly">Принудительное открытие сундука.</param>
        /// <param name="callback">Callback.</param>
        void OpenChestRequest(int slot, bool forcibly, Action<OpenChestResponse> callback);

        /// <summary>
        /// Запрос на улучшение скила.
        /// </summary>
        /// <param name="skill">Название скила.</param>
        /// <param name="callback">Callback.</param>
        void UpgradeSkill(string skill, Action<SkillResponse> callback);

        /// <summary>
        /// Запрос на назначение слота под скил.
        /// </summary>
        /// <param name="skill">Название скила.</param>
        /// <param name="slotIndex">Слот под назначение.</param>
        /// <param name="callback">Callback.</param>
        void SetSkillSlot(string skill, int slotIndex, Action<SkillResponse> callback = null);

        /// <summary>
        /// Запрос на получение товаров магазина по категории.
        /// </summary>
        /// <param name="category">Категория из магазина: РЕСУРСЫ, СУНДУКИ</param>
        /// <param name="callback">Callback.</param>
        void GetVirtualGoods(string category, Action<VirtualGood[]> callback);

        /// <summary>
        /// Запрос на покупку товара.
        /// </summary>
        /// <param name="code">Код товара.</param>
        /// <param name="callback">Callback.</param>
        void BuyVirtualGood(string code, Action<BuyVirtualGoodResponse> callback);

        /// <summary>
        /// Запрос на открытие персонажа.
        /// </summary>
        /// <param name="characterType">Тип персонажа.</param>
        /// <param name="buyCards">Покупать карточки перса.</param>
        /// <param name="callback">Callback.</param>
        void OpenCharacterRequest(CharacterType characterType, bool buyCards, Action callback);

        /// <summary>
        /// Запрос на покупку за реальную валюту.
        /// </summary>
        /// <param name="signature">Google signature.</param>
        /// <param name="signedData">Signed data.</param>
        /// <param name="callback">Callback.</param>
        void ReceiveGoogleProductRequest(string signature, string signedData, Action<ReceiveGoogleProductResponse> callback);

        /// <summary>
        /// Действие при обновление информации по еженедельному ивенту.
        /// </summary>
        event Action OnWeeklyEventInfoUpdate;

        /// <summary>
        /// Действие при обновлении слотов сундуков.
        /// </summary>
        event Action OnChestSlotsUpdated;

        /// <summary>
        /// Действие при получениии результата матча.
        /// </summary>
        event Action OnMatchResultReceived;

        /// <summary>
        /// Действие при обновлении информации о персонажах.
        /// </summary>
        event Action OnCharactersInfoUpdated;

        /// <summary>
        /// Действие при обновлении информации о рейтинг системе.
        /// </summary>
        event Action OnRatingSystemInfoUpdated;

        /// <summary>
        /// Получен ли профиль.
        /// </summary>
        bool ProfileReceived { get; }
    }
}
