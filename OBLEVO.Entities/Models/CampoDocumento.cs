/*
 * Stores one filled-in value for one Descritor on one Documento, so a document's descriptor values
 * are rows here keyed by IdDocumento and IdDescritor.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    [Table("CampoDocumento")]
    public class CampoDocumento
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdCampoDocumento { get; set; }

        [ForeignKey("IdDocumento")]
        public virtual Documento Documento { get; set; }

        [Required(ErrorMessage = "O Documento é obrigatório.")]
        [Display(Name = "Documento")]
        public int IdDocumento { get; set; }

        [ForeignKey("IdDescritor")]
        public virtual Descritor Descritor { get; set; }

        [Required(ErrorMessage = "O Descritor é obrigatório.")]
        [Display(Name = "Descritor")]
        public int IdDescritor { get; set; }

        /// <summary>
        /// Optional. MaxLength sets both the column size and the validation limit of 300
        /// characters; the descriptor's own TamanhoMaximo is not checked here.
        /// </summary>
        [MaxLength(300)]
        [Display(Name = "Valor")]
        public string ValorCampo { get; set; }
    }
}
