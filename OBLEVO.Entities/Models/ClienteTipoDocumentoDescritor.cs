/*
 * Join entity between ClienteTipoDocumento and Descritor, with one row per descriptor used by a
 * document type, carrying its position and whether filling it in is obligatory.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    [Table("ClienteTipoDocumentoDescritor")]
    public class ClienteTipoDocumentoDescritor
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdClienteTipoDocumentoDescritor { get; set; }
        //Relacionamento com o Tipo de Documento e Descritor
        [ForeignKey("IdDescritor")]
        public virtual Descritor Descritor { get; set; }

        [Required(ErrorMessage = "O Descritor é obrigatório.")]
        public int IdDescritor { get; set; }

        //Relacionamento com o Tipo de Documento e Descritor
        [ForeignKey("IdClienteTipoDocumento")]
        public virtual ClienteTipoDocumento ClienteTipoDocumento { get; set; }

        [Required(ErrorMessage = "A Temporalidade é obrigatório.")]
        public int IdClienteTipoDocumento { get; set; }

        [Required(ErrorMessage = "Preencha a ordem do descritor")]
        [Display(Name = "Ordem do Descritor")]
        public virtual int Ordem { get; set; }
        

        /// <summary>
        /// Defaults to false, so a new link marks the descriptor as not obligatory until set.
        /// </summary>
        [Display(Name = "Obrigatório?")]
        public bool Requerido { get; set; }
    }
}
