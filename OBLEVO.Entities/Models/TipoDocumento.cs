/*
 * Maps a TipoDocumento row, a named document type of up to 150 characters that
 * ClienteTipoDocumento rows refer to. Its collection starts empty, so a new type never holds null
 * there.
 */
namespace OBLEVO.Entities.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    [Table(name:"TipoDocumento")]
    public class TipoDocumento
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdTipoDocumento { get; set; }

        [Required(ErrorMessage = "O Nome do Tipo de Documento é obrigatório.")]
        [Display(Name = "Nome do Tipo de Documento")]
        [MaxLength(150)]
        public string NomeTipoDocumento { get; set; }

        /// <summary>
        /// The collection side of the link to ClienteTipoDocumento. It is virtual so EF can load it
        /// lazily.
        /// </summary>
        public virtual ICollection<ClienteTipoDocumento> ClienteTipoDocumento { get; set; }

        public TipoDocumento()
        {
            this.ClienteTipoDocumento = new HashSet<ClienteTipoDocumento>();
        }
    }
}
