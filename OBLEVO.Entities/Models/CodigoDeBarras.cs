/*
 * Maps the CodigoDeBarras table, which holds only an identity key and a barcode string with no
 * length limit or required check.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    [Table("CodigoDeBarras")]
    public class CodigoDeBarras
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdCodigoDeBarras { get; set; }

        [Display(Name = "Codigo de Barras")]
        public virtual string Codigo { get; set; }
    }
}
