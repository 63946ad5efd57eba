/*
 * Base class with no key or table of its own that gives Cliente its company identity fields: legal
 * name, CNPJ, state registration and business phones, along with their length and required rules.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    public class PessoaJuridica
    {
        [Required(ErrorMessage = "A Razão Social é obrigatório.")]
        [MaxLength(100)]
        [Display(Name = "Razão Social")]
        public string RazaoSocial { get; set; }

        [Required(ErrorMessage = "O CNPJ é obrigatório.")]
        [MaxLength(20)]
        [Display(Name = "CNPJ")]
        public string CNPJ { get; set; }

        [MaxLength(20)]
        [Display(Name = "Inscrição Estadual")]
        public string InscricaoEstadual { get; set; }

        /// <summary>
        /// DataType.PhoneNumber is only a display and input hint; unlike [Phone], it does not check
        /// the number's format, so only the required rule applies.
        /// </summary>
        [Required(ErrorMessage = "O Telefone Empresarial é obrigatório.")]
        [Display(Name = "Telefone Empresarial")]
        [DataType(DataType.PhoneNumber)]
        public string TelefoneEmpresarial { get; set; }

        [Display(Name = "Telefone Celular")]
        [DataType(DataType.PhoneNumber)]
        public string CelularEmpresarial { get; set; }
    }
}
