/*
 * Maps the vw_resumo_cliente view, one row per box, with its client, lot, box and lot numbers, and
 * document total.
 */
namespace OBLEVO.Entities.Models.Views
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.ModelConfiguration;
    [Table(name:"vw_resumo_cliente")]
    public class ResumoCliente
    {
        [Key]
        public int IdCaixa { get; set; }
        public int IdCliente { get; set; }
        public int IdLote { get; set; }
        public long NumeroCaixaCliente { get; set; }
        public int NumeroLote { get; set; }
        public int TotalDocumentos { get; set; }
        
    }

    /// <summary>
    /// Fluent configuration that names the same view as the Table attribute, so whichever one EF
    /// applies, the entity reads from vw_resumo_cliente.
    /// </summary>
    public class ResumoClienteConfiguration : EntityTypeConfiguration<ResumoCliente>
    {
        public ResumoClienteConfiguration()
        {
            this.ToTable("vw_resumo_cliente");
        }
    }
}
