/*
 * Maps an ItensContrato row linking one Contrato to one Servico, with a Valor and optional
 * DataInicio and DataFim. Both keys are required ints, each paired with its navigation property by
 * a ForeignKey attribute.
 */
namespace OBLEVO.Entities.Models
{    
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("ItensContrato")]
    public class ItensContrato
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdItensContrato { get; set; }

        [ForeignKey("IdContrato")]
        public virtual Contrato Contrato { get; set; }
        
        
        [Required(ErrorMessage = "O Contrato é obrigatório.")]
        [Display(Name = "IdContrato")]
        public int IdContrato { get; set; }

        [ForeignKey("IdServico")]
        public virtual Servico Servico { get; set; }
        
        
        [Required(ErrorMessage = "O Servico é obrigatório.")]
        [Display(Name = "Serviço")]
        public int IdServico { get; set; }

        /// <summary>
        /// Declared virtual, which lets EF change-tracking proxies override it. It has no Required
        /// or range check, so zero or negative amounts are accepted.
        /// </summary>
        public virtual decimal Valor { get; set; }

        /// <summary>
        /// Both dates are nullable, and a null leaves that end of the range open.
        /// </summary>
        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido"), DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true), Display(Name = "Data Inicial")]
        public DateTime? DataInicio { get; set; }

        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido"), DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true), Display(Name = "Data Final")]
        public DateTime? DataFim { get; set; }

    }
}
