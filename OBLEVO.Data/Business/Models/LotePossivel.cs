/*
 * Pairs a lot entity with a description and a link back to its CaixaPossivel.
 */
using OBLEVO.Entities.Models;

namespace OBLEVO.Data.Business.Models
{
    public class LotePossivel
    {
        public Lote Lote { get; set; }
        public string Descricao { get; set; }
        public CaixaPossivel CaixaPossivel { get; set; }
    }
}
