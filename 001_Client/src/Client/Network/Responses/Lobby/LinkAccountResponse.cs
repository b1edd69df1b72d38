/*
 * Account linking reply: a result code, plus an account name, login and password.
 */
namespace Client.Network.Responses.Lobby
{
    public class LinkAccountResponse : Response
    {
        /// <summary>
        /// Код результата привязки, как его присылает сервер.
        /// </summary>
        public enum Result
        {
            ErrorAccountExists,
            Transfer,
            Success,
            AlreadyLinkedToCurrentAccount,
            /// <summary>
            /// These aliases share the values of Success and Transfer, so a switch cannot list both
            /// names of a pair.
            /// </summary>
            LinkedToCurrentAccount = Success,
            ReturnedOtherAccount = Transfer,
        }

        public Result result;
        public string existsAccountName;
        public string login;
        public string password;
    }
}
