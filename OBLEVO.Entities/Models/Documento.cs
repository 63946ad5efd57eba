/*
 * Maps a document record that sits in a required Lote, belongs to a required Cliente and a
 * required ClienteTipoDocumento, and may be tied to a Setor. It holds a description, creation and
 * document dates, a barcode, availability and purge flags, and its sequence number inside the lot.
 * Related digital files, service-order items, descriptor values (CampoDocumento) and lot history
 * hang off it as collections that the constructor creates empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    [Table("Documento")]
    public class Documento
    {
        /// <summary>
        /// Values start at 1; the Display names are the labels UI helpers show, such as "Cópia" for
        /// Copia.
        /// </summary>
        public enum StatusDoDocumento
        {
            [Display(Name = "Minuta")]
            Minuta = 1,
            [Display(Name = "Original")]
            Original = 2,
            [Display(Name = "Cópia")]
            Copia = 3
        }


        public enum FormasDoDocumento
        {
            [Display(Name = "Caderno")]
            Caderno = 1,
            [Display(Name = "Dispositivo")]
            Dispositivo = 2,
            [Display(Name = "Folha")]
            Folha = 3,
            [Display(Name = "Livro")]
            Livro = 4,
            [Display(Name = "Mapa")]
            Mapa = 5,
            [Display(Name = "Planta")]
            Planta = 6,
            [Display(Name = "Rolo de Filme")]
            RoloDeFilme = 7
        }


        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdDocumento { get; set; }

        [ForeignKey("IdCliente")]
        public virtual Cliente Cliente { get; set; }

        [ForeignKey("IdLote")]
        public virtual Lote Lote { get; set; }

        [Required(ErrorMessage = "O Lote é obrigatório.")]
        [Display(Name = "Lote")]
        public int IdLote { get; set; }

        [ForeignKey("IdSetor")]
        public virtual Setor Setor { get; set; }

        /// <summary>
        /// Nullable, so the Setor link is optional, unlike Lote, Cliente and ClienteTipoDocumento,
        /// whose int keys always hold a value.
        /// </summary>
        [Display(Name = "Setor")]
        public int? IdSetor { get; set; }

        [Required(ErrorMessage = "O Cliente é obrigatório.")]
        [Display(Name = "Cliente")]
        public int IdCliente { get; set; }

        [Display(Name = "Descrição")]
        [MaxLength(600)]
        public string DescricaoDocumento { get; set; }

        /// <summary>
        /// Shown with the time of day in dd-MM-yyyy HH:mm:ss even though DataType is Date. Edit
        /// fields use the same pattern, unlike DataDoDocumento's yyyy-MM-dd.
        /// </summary>
        [Display(Name = "Data de Criação")]
        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        [Required(ErrorMessage = "A Data de Criação é obrigatório.")]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}", ApplyFormatInEditMode = true)]
        public DateTime DataCriacaoDocumento { get; set; }

        [Required(ErrorMessage = "A Data do Documento é obrigatório.")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        [Display(Name = "Data do Documento")]
        public DateTime DataDoDocumento { get; set; }


        [ForeignKey("IdClienteTipoDocumento")]
        public virtual ClienteTipoDocumento ClienteTipoDocumento { get; set; }

        [Display(Name = "Tipo de Documento")]
        [Required(ErrorMessage = "A Temporalidade é obrigatório.")]
        public int IdClienteTipoDocumento { get; set; }

        [Display(Name = "Código de Barras")]
        [MaxLength(300)]
        public string CodeDeBarrasDocumento { get; set; }

        /// <summary>
        /// Disponivel and Expurgado are plain bools, so a new document starts as not available and
        /// not purged until they are set.
        /// </summary>
        [Display(Name = "Disponível?")]
        public bool Disponivel { get; set; }

      
        public bool Expurgado { get; set; }

        /// <summary>
        /// Position of the document within its Lote. It is not generated here, so callers must
        /// assign it, and 0 is the unset value.
        /// </summary>
        public int SequencialNoLote { get; set; }
        public virtual ICollection<DocumentoDigital> DocumentoDigital { get; set; }
        public virtual ICollection<ItemOrdemServico> ItemOrdemServico { get; set; }
        public virtual ICollection<CampoDocumento> CampoDocumento { get; set; }
        public virtual ICollection<HistoricoLotesDocumento> HistoricoLotesDocumento { get; set; }


        public string GetDescricaoCompleta()
        {
            var descricao = "";

            if (this.CampoDocumento != null)
            {
                int qtdCampoDoctos = this.CampoDocumento.Count;
            }

            return descricao;

        }

        /// <summary>
        /// Creating every collection as an empty set lets code add related rows to a new document
        /// before it is saved, without null checks.
        /// </summary>
        public Documento()
        {
            DocumentoDigital = new HashSet<DocumentoDigital>();
            ItemOrdemServico = new HashSet<ItemOrdemServico>();
            CampoDocumento = new HashSet<CampoDocumento>();
            HistoricoLotesDocumento = new HashSet<HistoricoLotesDocumento>();
        }
    }
}
