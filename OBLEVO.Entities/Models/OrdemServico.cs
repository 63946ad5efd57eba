/*
 * Maps a service order row: who attends it and who requests it, an optional parent order, sector
 * and client, its status and type, its order and delivery dates, and the ItemOrdemServico lines
 * under it. The nested enums define the allowed status and type values, which are stored as
 * integers. The constructor starts ItemOrdemServico empty so items can be added before saving.
 */
namespace OBLEVO.Entities.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Validation;
    [Table(name:"OrdemServico")]
    public class OrdemServico
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdOrdemServico { get; set; }

        /// <summary>
        /// There is no ForeignKey attribute here. EF pairs this navigation with AtendenteUserId by
        /// its naming convention, which joins the navigation name to the Usuario key Id. That is
        /// why the id field is a string, like the Identity user key.
        /// </summary>
        [Display(Name = "Usuário Atendente")]
        public virtual Usuario AtendenteUser { get; set; }

        [Display(Name = "Usuário Atendente")]
        public string AtendenteUserId { get; set; }

        /// <summary>
        /// Paired with SolicitanteUserId by the same naming convention as the attending user.
        /// </summary>
        [Display(Name = "Usuário Solicitante")]
        public virtual Usuario SolicitanteUser { get; set; }

        [Display(Name = "Usuário Solicitante")]
        public string SolicitanteUserId { get; set; }

        [Required(ErrorMessage = "O Nome da Ordem de Serviço é obrigatório.")]
        [Display(Name = "Nome")]
        [MaxLength(100)]
        public string NomeOrdemServico { get; set; }

        /// <summary>
        /// Self-reference: an order can point to another OrdemServico as its parent. A null
        /// IdOrdemServicoPai marks an order with no parent.
        /// </summary>
        [ForeignKey("IdOrdemServicoPai")]
        public virtual OrdemServico OrdemServicoPai { get; set; }

        [Display(Name = "Ordem de Serviço Pai")]
        public int? IdOrdemServicoPai { get; set; }

        [ForeignKey("IdSetor")]
        public virtual Setor Setor { get; set; }

        [Display(Name = "Setor")]
        public int? IdSetor { get; set; }

        [ForeignKey("IdCliente")]
        public virtual Cliente Cliente { get; set; }

        [Display(Name = "Cliente")]
        public int? IdCliente { get; set; }

        /// <summary>
        /// Defaults to 0, which is Nulo, so an order whose status is never set still passes the
        /// enum check.
        /// </summary>
        [EnumDataType(typeof(StatusOrdemServicos))]
        [Display(Name = "Status")]
        public StatusOrdemServicos StatusOrdemServico { get; set; }

        /// <summary>
        /// Members keep their declared order from 0. The report view and the stored values
        /// depend on it, so insert new members only at the end.
        /// </summary>
        public enum StatusOrdemServicos
        {
            [Display(Name = "Nulo")]
            Nulo,
            [Display(Name = "Aberto")]
            Aberto,
            [Display(Name = "Requisitado")]
            Requisitado,
            [Display(Name = "Em Preparação")]
            EmPreparacao,
            [Display(Name = "Em Transporte")]
            EmTransporte,
            [Display(Name = "Entregue Para o Cliente")]
            Entregue,
            [Display(Name = "Preparando Devolução para Mantenedora")]
            PreparandoDevolucao,
            [Display(Name = "Requisitada Devolução para Mantenedora")]
            RequisitadaDevolucao,
            [Display(Name = "Em Transporte Para a Mantenedora")]
            EmTransporteMantenedora,
            [Display(Name = "Entregue Para a Mantenedora")]
            EntregueParaMantenedora,
            [Display(Name = "Processada Devolução na Mantenedora")]
            ProcessadaDevolucao,
            [Display(Name = "Em Edição")]
            EmEdicao,
            [Display(Name = "Aguardando Confirmação do Cliente")]
            AguardandoConfirmacaoCliente,
            [Display(Name = "Em Análise")]
            EmAnalise,
            [Display(Name = "Separando")]
            Separando,
            [Display(Name = "Em Edição Devolução")]
            EmEdicaoDevolucao,
            [Display(Name = "Aguardando Devolução na Mantenedora")]
            AguardandoDevolucaoNaMantenedora,
            [Display(Name = "Devolvido Para a Mantenedora")]
            DevolvidoParaMantenedora
        }

        /// <summary>
        /// The yyyy-MM-dd edit format is the form an HTML date input reads and writes. The delivery
        /// date below uses the culture's short date pattern instead.
        /// </summary>
        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [Display(Name = "Data do Pedido")]
        public DateTime DataPedidoOrdemServico { get; set; }

        [DataType(DataType.Date, ErrorMessage = "Data em formato inválido")]
        [DisplayFormat(DataFormatString = "{0:d}", ApplyFormatInEditMode = true)]
        [Display(Name = "Data da Entrega")]
        public DateTime? DataEntregaOrdemServico { get; set; }

        /// <summary>
        /// The delivery time is kept as free text, separate from the date, with no format check.
        /// </summary>
        [Display(Name = "Hora de Entrega")]
        public string HoraEntregaOrdemServico { get; set; }

        [Display(Name = "Observação da OS")]
        public string ObservacaoOrdemServico { get; set; }

        /// <summary>
        /// Members start at 1, so a type left at the default 0 is not a defined value and
        /// EnumDataType fails with the required message. For example, Pedido is stored as 1 and
        /// Devolucao as 2.
        /// </summary>
        [EnumDataType(typeof(TiposOrdemServicos), ErrorMessage = "O Tipo da Ordem de Serviço é obrigatório.")]
        [Display(Name = "Tipo")]
        public TiposOrdemServicos TipoOrdemServico { get; set; }

        public enum TiposOrdemServicos
        {
            Pedido = 1,
            [Display(Name = "Devolução")]
            Devolucao
        }

        public virtual ICollection<ItemOrdemServico> ItemOrdemServico { get; set; }

        public OrdemServico()
        {
            this.ItemOrdemServico = new HashSet<ItemOrdemServico>();
        }
    }
}
