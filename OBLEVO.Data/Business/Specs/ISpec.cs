/*
 * Declares one operation, Executar, which implementations use to run their work.
 */
namespace OBLEVO.Data.Business.Specs
{
    public interface ISpec
    {
        void Executar();
    }
}
