/*
 * Maps a Fatura row tied to one required Contrato. It covers the period from PeriodoInicial to
 * PeriodoFinal, carries a paid flag, and owns its ItensFatura lines through their IdFatura.
 */
namespace OBLEVO.Entities.Models
{    
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Fatura")]
    public class Fatura
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int IdFatura { get; set; }

        [ForeignKey("IdContrato")]
        public virtual Contrato Contrato { get; set; }

       [Display(Name = "Contrato")]
        [Required(ErrorMessage = "O Contrato é obrigatório.")]
        public int IdContrato { get; set; }

        /// <summary>
        /// A DateTime cannot be null, so Required never fails here, and an unset value is
        /// DateTime.MinValue. The yyyy-MM-dd edit format matches what HTML date inputs expect.
        /// </summary>
        [Required(ErrorMessage = "A Data de Inicio é obrigatório."),DisplayFormat(DataFormatString="{0:yyyy-MM-dd}", ApplyFormatInEditMode=true), DataType(DataType.Date, ErrorMessage = "Data em formato inválido"), Display(Name = "Periodo Inicial")]
        public System.DateTime PeriodoInicial { get; set; }

        [Required(ErrorMessage = "A Data de Fim é obrigatório."), DataType(DataType.Date, ErrorMessage = "Data em formato inválido"), Display(Name = "Periodo Final"), DisplayFormat(DataFormatString="{0:yyyy-MM-dd}", ApplyFormatInEditMode=true)]        
        public System.DateTime PeriodoFinal { get; set; }

        [Display(Name = "Fatura Paga?")]        
        public bool IsPago { get; set; }

        /// <summary>
        /// No constructor initialises this collection, so it stays null on a new Fatura until EF
        /// loads it or code assigns it.
        /// </summary>
        public virtual ICollection<ItensFatura> ItensFatura { get; set; }
        
    }
}
