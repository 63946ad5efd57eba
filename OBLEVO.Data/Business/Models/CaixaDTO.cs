/*
 * Flattens a box for transfer, with a selection flag and its lots as LoteDTO entries; here
 * NumeroCaixa is a string.
 */
using System.Collections.Generic;

namespace OBLEVO.Data.Business.Models
{
    public class CaixaDTO
    {
        public int IdCaixa { get; set; }
        public string NomeCaixa { get; set; }
        public string NumeroCaixa { get; set; }
        public int IdCliente { get; set; }
        public bool Selected { get; set; }
        public List<LoteDTO> ListaLotes { get; set; }
        public string CodigoDeBarras { get; set; }
    }
}
