/*
 * Maps one line of a Fatura, pointing at the ItensContrato it charges for and holding Quantidade,
 * a total Valor, DataLancamento, Detalhes and the requesting user. Fatura.ItensFatura is the other
 * side of IdFatura.
 */
namespace OBLEVO.Entities.Models
{    
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("ItensFatura")]
    public class ItensFatura
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int IdItensFatura { get; set; }

        [ForeignKey("IdFatura")]
        public virtual Fatura Fatura { get; set; }

        [Display(Name = "Fatura")]
        [Required(ErrorMessage = "A Fatura é obrigatório.")]
        public int IdFatura { get; set; }

        [ForeignKey("IdItensContrato")]
        public virtual ItensContrato ItensContrato { get; set; }

        [Display(Name = "Item do Contrato")]
        [Required(ErrorMessage = "O Item do Contrato é obrigatório.")]
        public int IdItensContrato { get; set; }


        /// <summary>
        /// Required on an int or a decimal never fails, since neither can be null, so 0 passes.
        /// </summary>
        [Required(ErrorMessage = "A Quantidade é obrigatório.")]
        [Display(Name = "Quantidade")]
        public int Quantidade { get; set; }

        [Display(Name = "Valor Total")]
        [Required(ErrorMessage = "O Valor é obrigatório.")]
        public decimal Valor { get; set; }

        /// <summary>
        /// Only the date part is shown and edited, as yyyy-MM-dd.
        /// </summary>
        [Display(Name = "Data de Lançamento"), DataType(DataType.Date, ErrorMessage = "Data em formato inválido"), DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime DataLancamento { get; set; }

        [Display(Name = "Detalhes")]
        public string Detalhes { get; set; }

        /// <summary>
        /// Unlike the other navigations in this class, this one has no ForeignKey attribute. The
        /// SolicitanteUserId property beside it holds the user's string key.
        /// </summary>
        public virtual Usuario SolicitanteUser { get; set; }

        [Display(Name = "Usuário Solicitante")]
        public string SolicitanteUserId { get; set; }
        
    }
}
