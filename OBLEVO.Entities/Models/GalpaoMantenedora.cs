/*
 * Maps the join table that links Galpao to Mantenedora, one row per pairing. Each side is held as
 * a required int key with its navigation property bound by a ForeignKey attribute.
 */
namespace OBLEVO.Entities.Models
{    
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("GalpaoMantenedora")]
    public class GalpaoMantenedora
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int IdGalpaoMantenedora { get; set; }

        [Display(Name = "Mantenedora")]        
        [ForeignKey("IdMantenedora")]
        public virtual Mantenedora Mantenedora { get; set; }

        [Required(ErrorMessage = "A Mantenedora é obrigatório.")]
        [Display(Name = "Mantenedora")]
        public int IdMantenedora { get; set; }

        [ForeignKey("IdGalpao")]
        [Display(Name = "Galpão")]
        public virtual Galpao Galpao { get; set; }

        /// <summary>
        /// No unique constraint is declared on the pair, so the same Galpao and Mantenedora can
        /// appear together in more than one row.
        /// </summary>
        [Required(ErrorMessage = "O Galpão é obrigatório.")]
        [Display(Name = "Galpão")]
        public int IdGalpao { get; set; }
        
    }
}
