/*
 * Maps a box in the Caixa table that is placed in one Galpao, owned by one Cliente and held in one
 * EstruturaFisica. Each of these links uses an int key named by [ForeignKey] on its navigation
 * property. A box has its own required number plus an optional free-text number from the client,
 * and it gathers Lote rows and HistoricoLotesDocumento entries.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    [Table("Caixa")]
    public class Caixa
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdCaixa { get; set; }

        [ForeignKey("IdGalpao")]
        public virtual Galpao Galpao { get; set; }

        [Required(ErrorMessage = "O Galpão é obrigatório.")]
        [Display(Name = "Galpão")]
        public int IdGalpao { get; set; }

        [ForeignKey("IdCliente")]
        public virtual Cliente Cliente { get; set; }

        [Required(ErrorMessage = "O Cliente é obrigatório.")]
        [Display(Name = "Cliente")]
        public int IdCliente { get; set; }

        [Required(ErrorMessage = "O Número da Caixa é obrigatório.")]
        [Display(Name = "Número da Caixa")]
        public int NumeroCaixa { get; set; }

        [Display(Name = "Número da Caixa do Cliente")]
        public string NumeroCaixaCliente { get; set; }
        
        [Required(ErrorMessage = "O Nome da Caixa é obrigatório.")]
        [Display(Name = "Nome da Caixa")]
        public string NomeCaixa { get; set; }

        [ForeignKey("IdEstruturaFisica")]
        public virtual EstruturaFisica EstruturaFisica { get; set; }

        [Required(ErrorMessage = "A Estrutura Física é obrigatório.")]
        [Display(Name = "Estrutura Física")]
        public int IdEstruturaFisica { get; set; }

        /// <summary>
        /// Stored as text, not a number, so nothing here checks that it holds digits.
        /// </summary>
        [Display(Name = "Quantidade de Lotes")]
        public string QuantidadeDeLotes { get; set; }

        [Display(Name = "Codigo de Barras")]
        public string CodigoDeBarras { get; set; }

        /// <summary>
        /// A bool defaults to false, so a newly created box starts as not closed.
        /// </summary>
        [Display(Name = "Caixa Fechada?")]
        public bool CaixaFechada { get; set; }

        public virtual ICollection<Lote> Lote { get; set; }
        public virtual ICollection<HistoricoLotesDocumento> HistoricoLotesDocumento { get; set; }

        /// <summary>
        /// Both collections start as empty sets, so code can add lots or history entries to a new
        /// box without a null check.
        /// </summary>
        public Caixa()
        {
            Lote = new HashSet<Lote>();
            HistoricoLotesDocumento = new HashSet<HistoricoLotesDocumento>();
        }
    }
}
