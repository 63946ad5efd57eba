/*
 * Maps the vw_dados_cliente view, one row per IdCliente, with the client name and three box
 * figures. IdCliente is the key EF needs to track the rows.
 */
namespace OBLEVO.Entities.Models.Views
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    [Table(name:"vw_dados_cliente")]
    public class DadosCliente
    {
        [Key]
        public int IdCliente { get; set; }
        public String NomeCliente { get; set; }
        public int MenorCaixa { get; set; }
        public int MaiorCaixa { get; set; }
        public int quantidadeCaixas { get; set; }
    }
}
