/*
 * Maps a NumeracaoSequencialCaixa row that pairs a user login and a client id with a box number.
 * It has no navigation properties, so EF builds no relationship from IdCliente.
 */
namespace OBLEVO.Entities.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Validation;
    [Table(name:"NumeracaoSequencialCaixa")]
    public class NumeracaoSequencialCaixa
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdNumeracaoSequencialCaixa { get; set; }

        public virtual string LoginUsuario { get; set; }

        public virtual int IdCliente { get; set; }

        public virtual long NumeroCaixa { get; set; }
    }
}
