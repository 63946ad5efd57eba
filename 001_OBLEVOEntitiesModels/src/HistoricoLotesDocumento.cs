namespace OBLEVO.Entities.Models
{    
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    /// <summary>
    /// Records a document moving into a lot and box. It has no annotations, so EF resolves the FKs
    /// by naming convention.
    /// </summary>
    [Table("HistoricoLotesDocumento")]
    public class HistoricoLotesDocumento
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int IdHistoricoLotesDocumento { get; set; }
        public int IdDocumento { get; set; }
        public int IdLote { get; set; }
        public int IdCaixa { get; set; }
        /// <summary>
        /// The timestamp is stored as free text, so sorting and comparing follow string order.
        /// </summary>
        public string DataHora { get; set; }
        /// <summary>
        /// An int user key, while Historico and ItensFatura use string ids for Usuario.
        /// </summary>
        public int IdUsuario { get; set; }

        public virtual Lote Lote { get; set; }
        public virtual Caixa Caixa { get; set; }
        public virtual Documento Documento { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
