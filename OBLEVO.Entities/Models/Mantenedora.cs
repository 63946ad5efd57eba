/*
 * Maps a Mantenedora row, which inherits the PessoaJuridica members and adds its own name, an
 * optional address, and the GalpaoMantenedora and Cliente rows linked to it. Both collections
 * start empty, so they are never null on a new instance.
 */
namespace OBLEVO.Entities.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    [Table(name:"Mantenedora")]
    public class Mantenedora:PessoaJuridica
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdMantenedora { get; set; }

        [Required(ErrorMessage = "O Nome da Mantenedora é obrigatório.")]
        [Display(Name = "Nome da Mantenedora")]
        [MaxLength(100)]
        public string NomeMantenedora { get; set; }
        
        [ForeignKey("IdEndereco")]
        public virtual Endereco Endereco { get; set; }

        /// <summary>
        /// Nullable, so a Mantenedora can be saved with no Endereco.
        /// </summary>
        [Display(Name = "Endereço")]
        public int? IdEndereco { get; set; }

        public virtual ICollection<GalpaoMantenedora> GalpaoMantenedoras { get; set; }
        public virtual ICollection<Cliente> Clientes { get; set; }

        public Mantenedora()
        {
            GalpaoMantenedoras = new HashSet<GalpaoMantenedora>();
            Clientes = new HashSet<Cliente>();
        }
    }
}
