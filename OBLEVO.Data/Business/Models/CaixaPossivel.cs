/*
 * Holds a box entity with a description and its candidate lots; each LotePossivel points back to
 * this object.
 */
using OBLEVO.Entities.Models;
using System.Collections.Generic;

namespace OBLEVO.Data.Business.Models
{
    public class CaixaPossivel
    {
        public Caixa Caixa { get; set; }
        public int idCaixa { get; set; }
        public string Descricao { get; set; }
        public IList<LotePossivel> LotesPossiveis { get; set; }
    }
}
