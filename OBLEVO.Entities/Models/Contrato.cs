/*
 * Maps a client contract: the required Cliente link, the number, the validity, signature, start
 * and end dates, the process and notice numbers, the service-order delivery time in hours and a
 * string for the contract image. It declares no constructor, so ItensContrato stays null on a new
 * instance until it is assigned or loaded by EF.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    [Table("Contrato")]
    public class Contrato
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdContrato { get; set; }

        [ForeignKey("IdCliente")]
        public virtual Cliente Cliente { get; set; }

        [Required(ErrorMessage = "O Cliente é obrigatório.")]
        [Display(Name = "Cliente")]
        public int IdCliente { get; set; }

        /// <summary>
        /// A plain int with no [Required], so an unset contract number is saved as 0.
        /// </summary>
        [Display(Name = "Número do Contrato")]
        public int NumeroContrato { get; set; }

        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [Display(Name = "Data da Vigência")]
        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        public DateTime DataVigencia { get; set; }

        [Display(Name = "Data da Assinatura")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        public DateTime? DataAssinatura { get; set; }

        [Display(Name = "Número do Processo")]
        public int? NumeroProcesso { get; set; }

        [Display(Name = "Número do Edital")]
        public int? NumeroEdital { get; set; }

        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [Display(Name = "Data Inicial")]
        public DateTime? DataInical { get; set; }

        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [Display(Name = "Data Final")]
        public DateTime? DataFinal { get; set; }

        /// <summary>
        /// Hours are held as a decimal, so 3.5 means 3 h 30 min. The #0.00 format shows it as 3.50,
        /// using the current culture's decimal separator, and DataType.Currency only sets a display
        /// hint.
        /// </summary>
        [Display(Name = "Tempo para Entrega de OS (Em Horas)")]
        [DisplayFormat(DataFormatString = "{0:#0.00}", ApplyFormatInEditMode = true)]
        [DataType(DataType.Currency, ErrorMessage = "O tempo tem que ser em Horas, sendo 3.5 , 3 hs e 30 min.")]
        public decimal? TempoEntregaOS { get; set; }

        [Display(Name = "Imagem do Contrato")]
        public string ImagemContrato { get; set; }

        public virtual ICollection<ItensContrato> ItensContrato { get; set; }
    }
}
