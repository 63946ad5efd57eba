/*
 * Maps a UsuarioSetor row linking one Usuario to one Setor, so a user can belong to many sectors
 * and a sector can have many users. Each link has its own generated key.
 */
namespace OBLEVO.Entities.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Validation;
    [Table(name: "UsuarioSetor")]
    public class UsuarioSetor
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int IdUsuarioSetor { get; set; }

        [ForeignKey("IdUsuario")]
        public virtual Usuario Usuario { get; set; }

        /// <summary>
        /// A string because the Usuario key from Identity is a string.
        /// </summary>
        [Required(ErrorMessage = "O Usuario é obrigatório.")]
        [Display(Name = "Usuario")]
        public string IdUsuario { get; set; }

        [ForeignKey("IdSetor")]
        public virtual Setor Setor { get; set; }

        [Required(ErrorMessage = "O Setor é obrigatório.")]
        [Display(Name = "Setor")]
        public int IdSetor { get; set; }
    }
}
