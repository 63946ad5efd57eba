/*
 * Links a TipoDocumento to a Setor with retention periods, a classification code, notes and a
 * final destination. Documento rows point here, and ClienteTipoDocumentoDescritor rows list which
 * Descritor fields apply to it and in which order. TotalPrazo is computed in memory from the two
 * periods and is not stored.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    [Table("ClienteTipoDocumento")]
    public class ClienteTipoDocumento
    {
        /// <summary>
        /// Starts at 1, so a DestinacaoFinal left at 0 fails the [EnumDataType] check below.
        /// </summary>
        public enum DestinacoesFinais
        {
            Eliminar = 1 , 
            Preservar = 2
        }



        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdClienteTipoDocumento { get; set; }

        [ForeignKey("IdTipoDocumento")]
        public virtual TipoDocumento TipoDocumento { get; set; }
        
        [Required(ErrorMessage = "O Tipo de Documento é obrigatório.")]
        [Display(Name = "Tipo de Documento")]
        public int IdTipoDocumento { get; set; }

        [Display(Name = "Prazo Corrente")]
        public int? PrazoCorrente { get; set; }

        [Display(Name = "Prazo Intermediário")]
        public int? PrazoIntermediario { get; set; }

        /// <summary>
        /// Uses lifted nullable addition: periods of 2 and 5 give 7, but if either period is null
        /// the total is null. [NotMapped] keeps it out of the table, and assignments are ignored
        /// because the value is recomputed on every read.
        /// </summary>
        [NotMapped]
        public int? TotalPrazo
        {
            get
            {
                return PrazoCorrente + PrazoIntermediario;
            }
            set { }
        }
        
        
        [ForeignKey("IdSetor")]
        public virtual Setor Setor { get; set; }
        
        [Required(ErrorMessage = "O Setor é obrigatório.")]
        [Display(Name = "Setor")]
        public int IdSetor { get; set; }

        [MaxLength(10)]
        [Display(Name = "Código de Classificação")]
        public string CodigoDeClassificacao { get; set; }

        [MaxLength(300)]
        [Display(Name = "Observações")]
        public string Observacao { get; set; }

        [EnumDataType(typeof(DestinacoesFinais), ErrorMessage = "A Destinação Final é obrigatório.")]
        [Display(Name = "Destinação Final")]
        public DestinacoesFinais DestinacaoFinal { get; set; }

        public virtual ICollection<ClienteTipoDocumentoDescritor> ClienteTipoDocumentoDescritor { get; set; }
        public virtual ICollection<Documento> Documento { get; set; }

        public ClienteTipoDocumento()
        {
            ClienteTipoDocumentoDescritor = new HashSet<ClienteTipoDocumentoDescritor>();
            Documento = new HashSet<Documento>();
        }

        /// <summary>
        /// Appends each linked descriptor's name, each preceded by a comma and a space, in the
        /// collection's enumeration order. With no linked descriptors it returns an empty string.
        /// It reads Descritor on every link, so those must be loaded.
        /// </summary>
        public string RetornaTodosDescritores()
        {
            string descritores = string.Empty;

            if (this.ClienteTipoDocumentoDescritor != null && this.ClienteTipoDocumentoDescritor.Count > 0)
            {
                foreach (var ctdd in this.ClienteTipoDocumentoDescritor)
                {
                    descritores += ", " + ctdd.Descritor.NomeDescritor;
                }
            }

            return descritores;
        }
    }
}
