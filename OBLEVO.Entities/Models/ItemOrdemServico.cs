/*
 * Maps one Documento line of an OrdemServico. It records an optional DataDevolucao, a flag for the
 * next OS, a note, a ProcessadaDevolucao flag, and the origin and destination Caixa and Lote
 * numbers.
 */
namespace OBLEVO.Entities.Models
{    
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("ItemOrdemServico")]
    public class ItemOrdemServico
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdItemOrdemServico { get; set; }

        [ForeignKey("IdDocumento")]
        public virtual Documento Documento { get; set; }
        

        [Display(Name = "Documento")]
        [Required(ErrorMessage = "O Documento é obrigatório.")]
        public int IdDocumento { get; set; }

        /// <summary>
        /// Nullable, so null means no DataDevolucao has been set.
        /// </summary>
        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido"), Display(Name = "Data de Devolução")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime? DataDevolucao { get; set; }

        [ForeignKey("IdOrdemServico")]
        public virtual OrdemServico OrdemServico { get; set; }
        

        [Display(Name = "Ordem de Serviço")]
        [Required(ErrorMessage = "A Ordem de Serviço é obrigatório.")]
        public int IdOrdemServico { get; set; }

        [Display(Name = "Na próxima OS?")]
        public bool EntregaraNaProximaOS { get; set; }

        [MaxLength(300), Display(Name = "Observação")]
        public string ObservacaoEntrega { get; set; }

        public Boolean ProcessadaDevolucao { get; set; }

        /// <summary>
        /// The origin and destination numbers are plain columns with no navigation, so nothing
        /// keeps them in step with Caixa or Lote rows. The box numbers are ints and the lot numbers
        /// are strings.
        /// </summary>
        public int NumeroCaixaOrigem { get; set; }

        public string NumeroLoteOrigem { get; set; }

        public int NumeroCaixaDestino { get; set; }

        public string NumeroLoteDestino { get; set; }

        public string DetalheOsEmprestimo { get; set; }
    }
}
