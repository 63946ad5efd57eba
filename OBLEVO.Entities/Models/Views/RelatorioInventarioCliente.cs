/*
 * Maps the vw_inventario_cliente view into inventory report rows, one per document, with the ids
 * and names of its Mantenedora, client, sector, lot and box.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace OBLEVO.Entities.Models.Views
{
    [Table(name:"vw_inventario_cliente")]
    public class RelatorioInventarioCliente
    {
        /// <summary>
        /// IdDocumento is the key, so EF keeps one object per document id in a query result.
        /// </summary>
        [Key]
        public int IdDocumento { get; set; }
        public int IdMantenedora { get; set; }
        public int idCliente { get; set; }
        public int IdSetor { get; set; }
        public int IdLote { get; set; }
        public int IdCaixa { get; set; }
        public string NomeCliente { get; set; }
        public string NomeSetor { get; set; }
        public string DescricaoDocumento { get; set; }
        public DateTime DataCriacaoDocumento { get; set; }
        public string NumeroLote { get; set; }
        public string NumeroCaixaCliente { get; set; }
    }
}
