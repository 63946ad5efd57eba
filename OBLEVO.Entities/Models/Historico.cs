/*
 * Maps a Historico row that records an entry against some record. It stores a kind from
 * TiposDeFuncionalidades, that record's int id, a date, an optional field name and value, a
 * description, and the string key of the Usuario behind it. The enum is saved as its number.
 */
namespace OBLEVO.Entities.Models
{    
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System;
    
    [Table("Historico")]
    public class Historico
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int IdHistorico { get; set; }

        /// <summary>
        /// A bare int with no foreign key, so the database does not check that the record exists.
        /// It is read together with IdTipoFuncionalidade.
        /// </summary>
        [Display(Name = "Id do Registro")]
        public int IdRegistroHistorico { get; set; }

        /// <summary>
        /// Values run from 1 to 28 and are persisted as ints. ClienteTipoDocumentoDescritor sits
        /// last as 28 rather than in alphabetical order, and renumbering any member would change
        /// the meaning of rows already saved.
        /// </summary>
        public enum TiposDeFuncionalidades
        {
            [Display(Name = "Atividade")]
            Atividade = 1,
            [Display(Name = "Caixa")]
            Caixa = 2,
            [Display(Name = "Campo Documento")]
            CampoDocumento = 3,
            [Display(Name = "Cliente")]
            Cliente = 4,
            [Display(Name = "Cliente Tipo Documento")]
            ClienteTipoDocumento = 5,
            [Display(Name = "Contrato")]
            Contrato = 6,
            [Display(Name = "Descritor")]
            Descritor = 7,
            [Display(Name = "Documento")]
            Documento = 8,
            [Display(Name = "Documento Digital")]
            DocumentoDigital = 9,
            [Display(Name = "Estrutura Física")]
            EstruturaFisica = 10,
            [Display(Name = "Etiqueta")]
            Etiqueta = 11,
            [Display(Name = "Fatura")]
            Fatura = 12,
            [Display(Name = "Galpão Mantenedora")]
            GalpaoMantenedora = 13,
            [Display(Name = "Galpão")]
            Galpao = 14,
            [Display(Name = "Grupo")]
            Grupo = 15,
            [Display(Name = "Item Ordem de Serviço")]
            ItemOrdemServico = 16,
            [Display(Name = "Item Contrato")]
            ItemContrato = 17,
            [Display(Name = "Item Fatura")]
            ItemFatura = 18,
            [Display(Name = "Lote")]
            Lote = 19,
            [Display(Name = "Mantenedora")]
            Mantenedora = 20,
            [Display(Name = "Ordem de Serviço")]
            OrdemServico = 21,
            [Display(Name = "Relatório")]
            Relatorio = 22,
            [Display(Name = "Serviço")]
            Servico = 23,
            [Display(Name = "Setor")]
            Setor = 24,
            [Display(Name = "Tipo Documento")]
            TipoDocumento = 25,
            [Display(Name = "Usuário")]
            Usuario = 26,
            [Display(Name = "Usuário Setor")]
            UsuarioSetor = 27,
            [Display(Name = "Cliente Tipo Documento Descritor")]
            ClienteTipoDocumentoDescritor = 28,
        }

        /// <summary>
        /// Stored as the enum's int, so Fatura is saved as 12. The Display name is only used on
        /// screens.
        /// </summary>
        [Display(Name = "Tipo de Funcionalidade")]
        public TiposDeFuncionalidades IdTipoFuncionalidade { get; set; }

        /// <summary>
        /// The column keeps the full DateTime, but display and edit fields format only the date
        /// part, as yyyy-MM-dd.
        /// </summary>
        [Display(Name = "Data do Registro"), DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true), DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        public DateTime DataRegistroHistorico { get; set; }

        [MaxLength(50)]
        [Display(Name = "Campo")]
        public string Campo { get; set; }

        /// <summary>
        /// Campo and ValorCampo are each capped at 50 characters, so longer values fail the
        /// MaxLength check wherever validation runs.
        /// </summary>
        [MaxLength(50)]
        [Display(Name = "Valor do Campo")]
        public string ValorCampo { get; set; }

        [MaxLength(200)]
        [Display(Name = "Descrição")]
        public string Descricao { get; set; }

        /// <summary>
        /// A string key, matching the Identity user id type.
        /// </summary>
        [Display(Name = "Usuario")]
        public string IdUsuario { get; set; }

        [ForeignKey("IdUsuario")]
        public virtual Usuario Usuario { get; set; }
        
    }
}
