using Client.Lobby;

namespace Client.Network.Lobby
{
    /// <summary>
    /// Virtual good.
    /// </summary>
    public struct VirtualGood
    {
        /// <summary>
        /// Код товара.
        /// </summary>
        public string code;

        /// <summary>
        /// Название товара.
        /// </summary>
        public string name;

        /// <summary>
        /// Описание товара.
        /// </summary>
        public string description;

        /// <summary>
        /// Содержимое товара.
        /// </summary>
        public RewardInfo.VirtualGood[] content;

        /// <summary>
        /// Стоимость в золоте.
        /// </summary>
        public int costGold;

        /// <summary>
        /// Стоимость в серебре.
        /// </summary>
        public int costSilver;
    }
}
