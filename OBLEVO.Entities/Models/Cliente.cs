/*
 * Maps a client in the Cliente table. It inherits the company fields and their validation from
 * PessoaJuridica and adds a name, email, contact, a required Mantenedora and an optional Endereco.
 * Its Setores and Usuarios collections are created empty so they can be filled before saving.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    [Table("Cliente")]
    public class Cliente : PessoaJuridica
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdCliente { get; set; }

        [Required(ErrorMessage = "O Nome do Cliente é obrigatório.")]
        [Display(Name = "Nome do Cliente")]
        [MaxLength(150)]
        public string NomeCliente { get; set; }

        /// <summary>
        /// [Required] rejects an empty string as well as null; only the length is checked here, not
        /// the email format.
        /// </summary>
        [Required(ErrorMessage = "O Email é obrigatório.")]
        [MaxLength(100)]
        [Display(Name = "Email")]
        public string EmailCliente { get; set; }

        [Display(Name = "Contato")]
        [MaxLength(300)]
        public string ContatoCliente { get; set; }

        [ForeignKey("IdMantenedora")]
        public virtual Mantenedora Mantenedora { get; set; }

        [Required(ErrorMessage = "A Mantenedora é obrigatório.")]
        [Display(Name = "Mantenedora")]
        public int IdMantenedora { get; set; }

        [ForeignKey("IdEndereco")]
        public virtual Endereco Endereco { get; set; }

        /// <summary>
        /// Nullable, so a client can be saved with no address and the relationship to Endereco is
        /// optional.
        /// </summary>
        [Display(Name = "Endereço")]
        public int? IdEndereco { get; set; }

        public virtual ICollection<Setor> Setores { get; set; }

        public virtual ICollection<Usuario> Usuarios { get; set; }

        public Cliente()
        {
            Setores = new HashSet<Setor>();
            Usuarios = new HashSet<Usuario>();
        }
    }
}
