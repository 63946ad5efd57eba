using System;

namespace OBLEVO.Data.Business.Models
{
    /// <summary>
    /// Lot data for transfer with a selection flag; NumeroLote and NumeroLoteCliente are both
    /// strings.
    /// </summary>
    public class LoteDTO
    {
        public Int32 idLote { get; set; }
        public Int32 idCaixa { get; set; }
        public string NomeLote { get; set; }
        public string NumeroLote { get; set; }
        public string NumeroLoteCliente { get; set; }
        public bool Selected { get; set; }
    }
}
