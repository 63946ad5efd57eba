/*
 * Maps a ReservaLote row holding the client, the box, the reserving login, the time and a
 * free-text situation. IdCliente and IdCaixa have no navigation properties, so EF links them to no
 * other table.
 */
namespace OBLEVO.Entities.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Validation;
    [Table(name:"ReservaLote")]
    public class ReservaLote
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdReservaLote { get; set; }

        public int IdCliente { get; set; }

        public int IdCaixa { get; set; }

        public string LoginUsuario { get; set; }

        public DateTime DataHoraReserva { get; set; }

        public string Situacao { get; set; }
    }
}
