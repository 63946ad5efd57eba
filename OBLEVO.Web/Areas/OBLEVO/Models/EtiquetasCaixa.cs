namespace OBLEVO.Web.Areas.OBLEVO.Models
{
    /// <summary>
    /// Form of the box and lot label screens: the client's department and the range of boxes.
    /// </summary>
    public class EtiquetasCaixa
    {
        public int idCliente { get; set; }

        public int idSetor { get; set; }

        public int CaixaInicial { get; set; }

        public int CaixaFinal { get; set; }

        public bool CriarCaixas { get; set; }
    }
}
