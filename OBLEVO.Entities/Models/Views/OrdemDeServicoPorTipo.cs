/*
 * Maps the vw_ordemDeSericoPorTipo view, one row per order status with a count, and turns each
 * status into CSS classes for an icon.
 */
namespace OBLEVO.Entities.Models.Views
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    [Table(name:"vw_ordemDeSericoPorTipo")]
    public class OrdemDeServicoPorTipo
    {
        /// <summary>
        /// The status serves as the key, so EF treats each status as appearing only once in the
        /// view.
        /// </summary>
        [EnumDataType(typeof(OrdemServico.StatusOrdemServicos))]
        [Display(Name = "Status")]
        [Key]
        public OrdemServico.StatusOrdemServicos StatusOrdemServico { get; set; }
        [Display(Name = "Cliente")]
        public int Quantidade { get; set; }

        /// <summary>
        /// Returns the icon and colour classes for the row's status. For example, Entregue gives
        /// "pink ace-icon fa fa-check bigger-140". Aberto, Nulo and every status without a case,
        /// such as PreparandoDevolucao, give an empty string.
        /// </summary>
        public string getClasseStatus()
        {
            switch (StatusOrdemServico)
            {
                case OrdemServico.StatusOrdemServicos.Aberto:
                    return "";
                case OrdemServico.StatusOrdemServicos.Requisitado:
                    return "green ace-icon fa fa-upload bigger-140";
                case OrdemServico.StatusOrdemServicos.EmPreparacao:
                    return "red ace-icon fa fa-dropbox bigger-140";
                case OrdemServico.StatusOrdemServicos.EmTransporte:
                    return "blue ace-icon fa fa-automobile bigger-140";
                case OrdemServico.StatusOrdemServicos.Entregue:
                    return "pink ace-icon fa fa-check bigger-140";
                case OrdemServico.StatusOrdemServicos.EmTransporteMantenedora:
                    return "orange ace-icon fa fa-thumbs-o-up bigger-140";
                case OrdemServico.StatusOrdemServicos.ProcessadaDevolucao:
                    return "red ace-icon fa fa-check-square-o bigger-140";
                case OrdemServico.StatusOrdemServicos.Nulo:
                    return "";
                default:
                    return "";
            }


        }
    }
}
