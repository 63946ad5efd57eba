/*
 * Extends the ASP.NET Identity user with a name, surname and email, an optional owning Cliente,
 * and links to orders, activities, histories and sectors. Senha, SenhaAtual and RolesList are
 * form-only values that EF does not store. The constructor starts OrdemServico, Atividades,
 * Historicos and HistoricoLotesDocumento as empty sets.
 */
namespace OBLEVO.Entities.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Validation;
    using System.Web.Mvc;
    using Microsoft.AspNet.Identity.EntityFramework;

    public class Usuario : IdentityUser
    {
        /// <summary>
        /// Overrides the Identity user name only to make it required during model validation.
        /// </summary>
        [Required(ErrorMessage = "O UserName é obrigatório.")]
        public override string UserName { get; set; }

        [Required(ErrorMessage = "O Nome é obrigatório.")]
        [Display(Name = "Nome")]
        [MaxLength(100)]
        public string Nome { get; set; }

        [ForeignKey("IdCliente")]
        public virtual Cliente Cliente { get; set; }

        /// <summary>
        /// Nullable, so a user can exist with no Cliente.
        /// </summary>
        [Display(Name = "Cliente Pertencente")]
        public int? IdCliente { get; set; }

        /// <summary>
        /// Not mapped to a column. When a value is given, it must be 6 to 20 characters long.
        /// </summary>
        [StringLength(20, MinimumLength = 6)]
        [DataType(DataType.Password)]
        [NotMapped]
        public string Senha { get; set; }

        [DataType(DataType.Password)]
        [NotMapped]
        public string SenhaAtual { get; set; }

        [Display(Name = "Sobrenome")]
        [MaxLength(100)]
        [Required(ErrorMessage = "O Sobrenome é obrigatório.")]
        public string Sobrenome { get; set; }

        [DataType(DataType.EmailAddress)]
        [Required(ErrorMessage = "O Email é obrigatório.")]
        [Display(Name = "Email")]
        [MaxLength(100)]
        public string Email { get; set; }

        #region Properties internal to handle their display
        /// <summary>
        /// Holds the role choices for a select list in views. NotMapped keeps it out of the table.
        /// </summary>
        [NotMapped]
        public IEnumerable<SelectListItem> RolesList { get; set; }
        #endregion
        public virtual ICollection<OrdemServico> OrdemServico { get; set; }
        public virtual ICollection<Atividade> Atividades { get; set; }
        public virtual ICollection<Historico> Historicos { get; set; }
        public virtual ICollection<HistoricoLotesDocumento> HistoricoLotesDocumento { get; set; }
        public virtual ICollection<UsuarioSetor> UsuarioSetor { get; set; }

        public Usuario()
        {
            this.OrdemServico = new HashSet<OrdemServico>();
            Atividades = new HashSet<Atividade>();
            Historicos = new HashSet<Historico>();
            this.HistoricoLotesDocumento = new HashSet<HistoricoLotesDocumento>();
        }
    }
}
