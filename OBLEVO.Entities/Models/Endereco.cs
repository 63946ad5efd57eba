/*
 * Maps an Endereco row whose address parts are length-capped strings and whose state is one of the
 * nested Estados members, the 27 Brazilian federative units. Galpao refers to it through its
 * optional IdEndereco.
 */
namespace OBLEVO.Entities.Models
{    
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Endereco")]
    public class Endereco
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdEndereco { get; set; }

        [MaxLength(30)]
        [Display(Name = "Logradouro")]        
        public string LogradouroEndereco { get; set; }

        [MaxLength(50)]
        [Display(Name = "Complemento")]        
        public string ComplementoEndereco { get; set; }

        /// <summary>
        /// Held as a string of at most five characters, so values such as leading zeros are kept
        /// exactly as typed rather than stored as a number.
        /// </summary>
        [MaxLength(5)]
        [Display(Name = "Número")]        
        public string NumeroEndereco { get; set; }

        [MaxLength(50)]
        [Display(Name = "Bairro")]        
        public string BairroEndereco { get; set; }

        [MaxLength(100)]
        [Display(Name = "Município")]        
        public string MunicipioEndereco { get; set; }

        /// <summary>
        /// Stored as the enum's int value. A new Endereco left unset holds 0, which matches no
        /// member of Estados.
        /// </summary>
        [Display(Name = "UF")]
        public Estados UFEndereco { get; set; }

        /// <summary>
        /// Members run from 1 to 27 with no 0. Members without a Display attribute show their own
        /// name, so Bahia shows as Bahia while Ceara shows as Ceará. Renumbering a member would
        /// change what rows already saved mean.
        /// </summary>
        public enum Estados
        {
            Acre = 1,
            Alagoas = 2,
            [Display(Name = "Amapá")]
            Amapa = 3,
            Amazonas = 4,
            Bahia = 5,
            [Display(Name = "Ceará")]
            Ceara = 6,
            [Display(Name = "Distrito Federal")]
            DistritoFederal = 7,
            [Display(Name = "Espírito Santo")]
            EspiritoSanto = 8,
            [Display(Name = "Goiás")]
            Goias = 9,
            [Display(Name = "Maranhão")]
            Maranhao = 10,
            [Display(Name = "Mato Grosso")]
            MatoGrosso = 11,
            [Display(Name = "Mato Grosso do Sul")]
            MatoGrossodoSul = 12,
            /// <summary>
            /// The Display name is what users see in dropdowns; the number is what gets
            /// persisted.
            /// </summary>
            [Display(Name = "Minas Gerais")]
            MinasGerais = 13,
            [Display(Name = "Pará")]
            Para = 14,
            [Display(Name = "Paraíba")]
            Paraiba = 15,
            [Display(Name = "Paraná")]
            Parana = 16,
            Pernambuco = 17,
            [Display(Name = "Piauí")]
            Piaui = 18,
            [Display(Name = "Rio de Janeiro")]
            RiodeJaneiro = 19,
            [Display(Name = "Rio Grande do Norte")]
            RioGrandedoNorte = 20,
            [Display(Name = "Rio Grande do Sul")]
            RioGrandedoSul = 21,
            [Display(Name = "Rondônia")]
            Rondonia = 22,
            Roraima = 23,
            [Display(Name = "Santa Catarina")]
            SantaCatarina = 24,
            [Display(Name = "São Paulo")]
            SaoPaulo = 25,
            Sergipe = 26,
            Tocantins = 27
            
        }

        /// <summary>
        /// Up to ten characters, which leaves room for a formatted value like 12345-678 (nine
        /// characters) as well as bare digits.
        /// </summary>
        [Display(Name = "CEP")]
        [MaxLength(10)]
        public string CEPEndereco { get; set; }

    }
}
