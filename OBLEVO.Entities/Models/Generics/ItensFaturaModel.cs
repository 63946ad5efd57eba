namespace OBLEVO.Entities.Models.Generics
{
    /// <summary>
    /// Route values that carry one id.
    /// </summary>
    public class ItensFaturaModel<T>
    {
        public ItensFaturaModel(T id)
        {
            this.id = id;
        }

        public T id { get; set; }
    }
}
