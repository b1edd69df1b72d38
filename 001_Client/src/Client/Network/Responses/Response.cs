namespace Client.Network.Responses
{
    /// <summary>
    /// Ответ сервера: текст ошибки, если запрос не удался.
    /// </summary>
    public class Response
    {
        public string error;

        public bool HasError
        {
            get { return !string.IsNullOrEmpty(error); }
        }
    }
}
