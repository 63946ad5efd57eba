/*
 * Maps a Galpao row with a name, contact text, email and an optional Endereco, plus its
 * Mantenedora links through GalpaoMantenedora rows and its Caixa rows. The constructor seeds both
 * collections with empty HashSets, so a new instance can take items before EF loads any.
 */
namespace OBLEVO.Entities.Models
{    
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Galpao")]
    public class Galpao
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int IdGalpao { get; set; }
        
        [Required(ErrorMessage = "O nome do galpão é obrigatório.")]
        [Display(Name = "Nome do Galpão")]
        [MaxLength(100)]
        public string NomeGalpao { get; set; }

        [Display(Name = "Contato")]
        [MaxLength(300)]
        public string ContatoGalpao { get; set; }

        [MaxLength(100)]
        [DataType(DataType.EmailAddress)]
        [Display(Name = "Email")]
        public string EmailGalpao { get; set; }

        [Display(Name = "Endereço")]
        [ForeignKey("IdEndereco")]
        public virtual Endereco Endereco { get; set; }
        /// <summary>
        /// Nullable, so a Galpao can be saved without an address, and Endereco then stays null.
        /// </summary>
        [Display(Name = "Endereço")]
        public int? IdEndereco { get; set; }

        public virtual ICollection<GalpaoMantenedora> GalpaoMantenedoras { get; set; }
        public virtual ICollection<Caixa> Caixa { get; set; }
        
        public Galpao()
        {
            GalpaoMantenedoras = new HashSet<GalpaoMantenedora>();
            Caixa = new HashSet<Caixa>();

        }
    }
}
