/*
 * Maps an ItensComposicaoFatura row of plain columns: FormaDeCalculo, IdCliente, Quantidade,
 * DataLancamento, Detalhes and SolicitanteUserId. It declares no navigation properties or foreign
 * keys, so none of these ids is checked against another table.
 */
namespace OBLEVO.Entities.Models
{    
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("ItensComposicaoFatura")]
    public class ItensComposicaoFatura
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdItensComposicaoFatura { get; set; }

        [Display(Name = "Forma de Calculo")]
        public int FormaDeCalculo { get; set; }

        public int IdCliente { get; set; }

        [Display(Name = "Quantidade")]
        public int Quantidade { get; set; }

        public DateTime DataLancamento { get; set; }

        [Display(Name = "Detalhes")]
        public string Detalhes { get; set; }

        [Display(Name = "Usuário Solicitante")]
        public string SolicitanteUserId { get; set; }
        
    }
}
