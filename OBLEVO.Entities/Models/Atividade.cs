/*
 * Describes a task stored in the Atividade table. It has a required title and description, a
 * creation date, an optional completion date, a status, and two user links: one for who asked and
 * one for who receives it. The attributes drive both EF column mapping and MVC validation and
 * labels, so changing a length or a required rule changes the schema and the forms together.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace OBLEVO.Entities.Models
{
    [Table("Atividade")]
    public class Atividade
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdAtividade { get; set; }

        [Required(ErrorMessage = "O Título é obrigatório.")]
        [MaxLength(100)]
        [Display(Name = "Título")]
        public string TituloAtividade { get; set; }

        [Required(ErrorMessage = "A Descrição é obrigatório.")]
        [MaxLength(300)]
        [Display(Name = "Descrição")]
        public string DescricaoAtividade { get; set; }

        /// <summary>
        /// With ApplyFormatInEditMode, edit fields also get the yyyy-MM-dd form, which is the form
        /// HTML date inputs read.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        [Display(Name = "Data de Criação")]
        public DateTime DataCriacao { get; set; }

        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [Display(Name = "Data de Conclusão")]
        public DateTime? DataConclusao { get; set; }

        /// <summary>
        /// The enum starts at 1, so a status left at its default 0 is not a defined value and fails
        /// this check with the "obrigatório" message.
        /// </summary>
        [EnumDataType(typeof(Status), ErrorMessage = "O Status é obrigatório.")]
        [Display(Name = "Status")]
        public Status StatusAtividade { get; set; }

        public virtual Usuario SolicitanteUser { get; set; }
        
        [Display(Name = "Usuário Solicitante")]
        public string SolicitanteUserId { get; set; }
        
        public virtual Usuario DestinatarioUser { get; set; }
        
        [Display(Name = "Usuário Destinatário")]
        public string DestinatarioUserId { get; set; }

        public enum Status
        {
            [Display(Name = "Aberta")]
            Aberta = 1,
            [Display(Name = "Em Atendimento")]
            EmAtendimento = 2,
            [Display(Name = "Concluída")]
            Concluida = 3
        }
    }
}
