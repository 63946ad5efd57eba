/*
 * Defines a descriptor, a named field with a data type and size. ClienteTipoDocumentoDescritor
 * attaches descriptors to document types, and CampoDocumento fills them with values for each
 * Documento.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    [Table("Descritor")]
    public class Descritor
    {
        /// <summary>
        /// Values start at 1, so a TipoDadoDescritor left at 0 fails validation; the Display name
        /// gives Numero its accented label.
        /// </summary>
        public enum TiposDados
        {
            Data = 1,
            [Display(Name="Número")]
            Numero = 2,
            Texto = 3,
            CNPJ = 4,
            CPF = 5
        }
        
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdDescritor { get; set; }

        [Required(ErrorMessage = "O Nome do Descritor é obrigatório.")]
        [MaxLength(100)]
        [Display(Name = "Nome do Descritor")]
        public string NomeDescritor { get; set; }

        [EnumDataType(typeof(TiposDados), ErrorMessage = "O Tipo de Dado é obrigatório.")]
        [Display(Name = "Tipo de Dado")]
        
        public TiposDados TipoDadoDescritor { get; set; }
        
        /// <summary>
        /// Non-nullable int, so leaving it blank stores 0 even though the label calls it optional.
        /// </summary>
        [Display(Name = "Tamanho Maximo (Opcional)")]
        public virtual int TamanhoMaximo { get; set; }

        public virtual ICollection<CampoDocumento> CampoDocumento { get; set; }
        public virtual ICollection<ClienteTipoDocumentoDescritor> ClienteTipoDocumentoDescritor { get; set; }

        public Descritor()
        {
            CampoDocumento = new HashSet<CampoDocumento>();
            ClienteTipoDocumentoDescritor = new HashSet<ClienteTipoDocumentoDescritor>();
        }
    }
}
