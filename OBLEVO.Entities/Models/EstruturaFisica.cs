/*
 * Maps an EstruturaFisica row that belongs to a required Galpao and has a type from
 * TiposEstrutura, a name, a QuantidadeMaximaCaixas text, a grade from NotasEstrutura, and an
 * optional barcode and notes. The constructor seeds the Caixa collection with an empty HashSet, so
 * boxes can be added to a new instance before EF loads anything.
 */
namespace OBLEVO.Entities.Models
{    
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("EstruturaFisica")]
    public class EstruturaFisica
    {
        
        #region No Filha
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int IdEstruturaFisica { get; set; }

        /// <summary>
        /// A nullable int with no navigation or ForeignKey attribute, so EF links it to no table.
        /// Null means no value has been set.
        /// </summary>
        [Display(Name = "Nó Filha")]
        public int? IdChildren { get; set; }

        #endregion
        public enum TiposEstrutura
        {
            Coluna = 1,
            Prateleira = 2,
            Estante = 3
        }
        #region Tipo Estrutura
        /// <summary>
        /// EnumDataType only accepts defined members. A default 0 fails validation with this
        /// message, while 1 (Coluna) through 3 (Estante) pass.
        /// </summary>
        [Display(Name = "Tipo de Estrutura")]
        [EnumDataType(typeof(TiposEstrutura), ErrorMessage = "O Tipo de Estrutura é obrigatório.")]
        public TiposEstrutura TipoEstrutura { get; set; }
        #endregion
        #region Nome da Estrutura

        [Required(ErrorMessage = "O Nome da Estrutura é obrigatório.")]
        [Display(Name = "Nome da Estrutura")]
        [MaxLength(100)]
        public string NomeEstrutura { get; set; }
        #endregion
        #region IdGalpao
        [ForeignKey("IdGalpao")]
        public virtual Galpao Galpao { get; set; }

        [Display(Name = "Galpão")]
        [Required(ErrorMessage = "O Galpão é obrigatório.")]
        public int IdGalpao { get; set; }
        #endregion
        #region QuantidadeMaximaCaixas
        /// <summary>
        /// Held as a string, so no numeric range is enforced. Required with its default settings
        /// rejects both null and an empty string.
        /// </summary>
        [Display(Name = "Quantidade Máxima de Caixas")]
        [Required(ErrorMessage="O Quantidade Máxima de Caixas é obrigatório.")]
        public string QuantidadeMaximaCaixas { get; set; }
        #endregion
        #region NotaEstrutura
        /// <summary>
        /// The Display names make dropdowns show the digits 1 to 10, and the stored value is the
        /// same number. Cinco is saved as 5 and shown as 5.
        /// </summary>
        public enum NotasEstrutura
        {
            [Display(Name = "1")]
            Um = 1,
            [Display(Name = "2")]
            Dois = 2,
            [Display(Name = "3")]
            Tres = 3,
            [Display(Name = "4")]
            Quatro = 4,
            [Display(Name = "5")]
            Cinco = 5,
            [Display(Name = "6")]
            Seis = 6,
            [Display(Name = "7")]
            Sete = 7,
            [Display(Name = "8")]
            Oito = 8,
            [Display(Name = "9")]
            Nove = 9,
            [Display(Name = "10")]
            Dez = 10
        }        

        /// <summary>
        /// Unlike TipoEstrutura, this property has no EnumDataType check, so an unset 0 passes
        /// validation.
        /// </summary>
        [Display(Name = "Nota da Estrutura")]
        public NotasEstrutura NotaEstrutura { get; set; }

        #endregion
        #region CodeDeBarrasEstrutura

        [Display(Name = "Código de Barras")]
        [MaxLength(300)]
        public string CodeDeBarrasEstrutura { get; set; }

        #endregion
        #region ObservacaoEstrutura

        [MaxLength(300), Display(Name="Observações")]
        public string ObservacaoEstrutura { get; set; }

        #endregion
        #region Caixa
        public virtual ICollection<Caixa> Caixa { get; set; }

        #endregion
        #region Construtor Classe EstruturaFisica
        public EstruturaFisica()
        {

            Caixa = new HashSet<Caixa>();
        }
        #endregion

    }
}
