namespace OBLEVO.Entities.Models
{    
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    /// <summary>
    /// Records a document moving into a lot and box. Lote, Caixa and Documento are bound to their
    /// keys by naming convention, the user by its annotation.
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
        /// The Identity user's string id, as in Historico and ItensFatura.
        /// </summary>
        public string IdUsuario { get; set; }

        public virtual Lote Lote { get; set; }
        public virtual Caixa Caixa { get; set; }
        public virtual Documento Documento { get; set; }
        [ForeignKey("IdUsuario")]
        public virtual Usuario Usuario { get; set; }
    }
}
