/*
 * Maps a Servico row: a required description plus the FormaDeCalculo value, stored as an integer,
 * that names how the service is counted.
 */
namespace OBLEVO.Entities.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    [Table(name: "Servico")]
    public class Servico
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdServico { get; set; }

        [Required(ErrorMessage = "O Nome do Serviço é obrigatório.")]
        [Display(Name = "Descricao Serviço")]
        public string Descricao { get; set; }

        [EnumDataType(typeof(FormaDeCalculoServico))]
        [Display(Name = "Forma de Cálculo")]
        public FormaDeCalculoServico FormaDeCalculo { get; set; }

        /// <summary>
        /// Numbering starts at 1, so the values run from ContagemDeCaixas at 1 to Rearquivamentos
        /// at 6. A default 0 is undefined and fails the EnumDataType check, which forces a choice.
        /// Add members only at the end so stored numbers keep their meaning.
        /// </summary>
        public enum FormaDeCalculoServico
        {
            [Display(Name = "Contagem de Caixas")]
            ContagemDeCaixas = 1,
            [Display(Name = "Contagem de OS Entregues")]
            ContagemDeOsEntregues,
            [Display(Name = "Lancamento Manual")]
            LancamentoManual,
            [Display(Name = "Downloads de Anexos de Documentos")]
            DownloadDeAnexos,
            [Display(Name = "Desarquivamentos de Documentos")]
            Desarquivamentos,
            [Display(Name = "Rearquivamentos de Documentos")]
            Rearquivamentos
        }
    }
}
