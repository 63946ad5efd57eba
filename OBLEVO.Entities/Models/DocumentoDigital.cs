/*
 * Maps a DocumentoDigital row holding an Arquivo string and a required Descricao of up to 300
 * characters, each row belonging to one Documento through IdDocumento, with the database assigning
 * IdDocumentoDigital on insert.
 */
namespace OBLEVO.Entities.Models
{    
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;


    [Table("DocumentoDigital")]
    public class DocumentoDigital
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdDocumentoDigital { get; set; }

        [ForeignKey("IdDocumento")]
        public virtual Documento Documento { get; set; }
        

        /// <summary>
        /// This is a non-nullable int, so the relationship to Documento is required and [Required]
        /// cannot reject 0. An insert needs the key of an existing Documento.
        /// </summary>
        [Required(ErrorMessage = "O Documento é obrigatório.")]
        [Display(Name = "Documento")]
        public int IdDocumento { get; set; }

        [Display(Name = "Arquivo")]
        public string Arquivo { get; set; }

        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido"), Display(Name = "Data de Criação")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime DataCriacao { get; set; }

        [Display(Name = "Descrição")]
        [Required(ErrorMessage = "A Descrição é obrigatório.")]
        [MaxLength(300)]
        public string Descricao { get; set; }

        
    }
}
