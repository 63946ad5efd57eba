/*
 * Maps one row of the Lote table for Entity Framework: a lot that belongs to one Caixa through
 * IdCaixa and gathers the Documento rows and history entries that point back to it. The database
 * generates IdLote, and the constructor fills both collections so a new lot can take items before
 * it is saved.
 */
namespace OBLEVO.Entities.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.SqlClient;
    [Table(name: "Lote")]
    public class Lote
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdLote { get; set; }

        /// <summary>
        /// The ForeignKey attribute tells EF to use IdCaixa as the column for this relationship
        /// instead of creating one of its own.
        /// </summary>
        [ForeignKey("IdCaixa")]
        public virtual Caixa Caixa { get; set; }

        [Required(ErrorMessage = "A Caixa é obrigatório.")]
        [Display(Name = "Caixa")]
        public int IdCaixa { get; set; }

        [Required(ErrorMessage = "O Número do Lote é obrigatório.")]
        [Display(Name = "Número do Lote")]
        public string NumeroLote { get; set; }

        [Required(ErrorMessage = "O Nome do Lote é obrigatório.")]
        [Display(Name = "Nome do Lote")]
        public string NomeLote { get; set; }

        [Display(Name = "Percentual do Lote Cheio")]
        public string PercentualLoteCheio { get; set; }

        [Display(Name = "Codigo de Barras")]
        public string CodigoDeBarras { get; set; }

        public virtual ICollection<Documento> Documento { get; set; }

        public virtual ICollection<HistoricoLotesDocumento> HistoricoLotesDocumento { get; set; }

        public Lote()
        {
            this.Documento = new HashSet<Documento>();
            this.HistoricoLotesDocumento = new HashSet<HistoricoLotesDocumento>();
        }
    }
}
