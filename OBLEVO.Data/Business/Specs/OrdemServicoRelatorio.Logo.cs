namespace OBLEVO.Data.Business.Specs
{
    using OBLEVO.Entities.Models;
    using System.Web;

    public partial class OrdemServicoRelatorio
    {
        /// <summary>
        /// Fills [%LOGO_MANTENEDORA%]. Neither Cliente nor Mantenedora has a logo, so the name of
        /// the client's Mantenedora is shown in its place.
        /// </summary>
        private string ObtemLogoCliente(Cliente cliente)
        {
            return HttpUtility.HtmlEncode(cliente.Mantenedora.NomeMantenedora);
        }
    }
}
