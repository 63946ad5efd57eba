/*
 * Maps a Setor row, a sector owned by one Cliente through the required IdCliente, with its name,
 * phone and abbreviation, plus the ClienteTipoDocumento and Documento rows that refer to it. The
 * constructor fills both collections so they are never null on a new sector.
 */
namespace OBLEVO.Entities.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    [Table(name:"Setor")]
    public class Setor
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdSetor { get; set; }

        [Required(ErrorMessage = "O Nome do Setor é obrigatório.")]
        [Display(Name = "Nome do Setor")]
        [MaxLength(150)]
        public string NomeSetor { get; set; }

        /// <summary>
        /// PhoneNumber only hints at how the field is shown and edited; it does not validate the
        /// format.
        /// </summary>
        [DataType(DataType.PhoneNumber)]
        [Display(Name = "Telefone")]
        public string TelefoneSetor { get; set; }

        [Display(Name = "Sigla")]
        [MaxLength(150)]
        public string SiglaSetor { get; set; }
        

        [ForeignKey("IdCliente")]
        public virtual Cliente Cliente { get; set; }

        [Required(ErrorMessage = "O Cliente é obrigatório.")]
        [Display(Name = "Cliente")]
        public int IdCliente { get; set; }
        

        public virtual ICollection<ClienteTipoDocumento> ClienteTipoDocumento { get; set; }

        public virtual ICollection<Documento> Documentos { get; set; }

        public Setor()
        {
            this.ClienteTipoDocumento = new HashSet<ClienteTipoDocumento>();
            Documentos = new HashSet<Documento>();
        }
    }
}
