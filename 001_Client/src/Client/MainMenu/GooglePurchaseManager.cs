/*
 * Buys a Google Play product, then forwards the returned signature and signed data to the lobby
 * server through MainMenuManager's lobbyNetwork, which answers the caller's callback. A purchase
 * without a signature gets an error response and is not sent to the server.
 */
using System;
using Client.Network.Responses.Lobby;

namespace Client.MainMenu
{
    /// <summary>
    /// Покупки за реальные деньги через Google Play; оплаченная покупка отправляется на сервер.
    /// </summary>
    internal class GooglePurchaseManager
    {
        private readonly MainMenuManager mainMenuManager;

        public GooglePurchaseManager(MainMenuManager mainMenuManager)
        {
            this.mainMenuManager = mainMenuManager;
        }

        public void Purchase(string productId, Action<ReceiveGoogleProductResponse> callback)
        {
            GooglePlay.Billing.Purchase(productId, (signature, signedData) =>
            {
                // A null signature counts as not paid. The caller gets a response carrying only
                // the error text, and no server request is made.
                if (signature == null)
                {
                    callback(new ReceiveGoogleProductResponse { error = "Purchase is not paid" });
                    return;
                }
                mainMenuManager.lobbyNetwork.ReceiveGoogleProductRequest(signature, signedData, callback);
            });
        }
    }
}
