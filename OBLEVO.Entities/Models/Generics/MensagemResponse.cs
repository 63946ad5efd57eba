namespace OBLEVO.Entities.Models.Generics
{
    /// <summary>
    /// JSON answer of a modal form: whether it succeeded and the url to go on to.
    /// </summary>
    public class MensagemResponse<T1, T2>
    {
        public MensagemResponse(T1 success, T2 url)
        {
            this.success = success;
            this.url = url;
        }

        public T1 success { get; set; }

        public T2 url { get; set; }
    }
}
