/*
 * Maps a ReservaCaixa row recording which login reserved a box for a client, when, and a free-text
 * situation. IdCliente is a plain column with no navigation, so EF sets up no relationship for it.
 */
namespace OBLEVO.Entities.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Validation;
    [Table(name:"ReservaCaixa")]
    public class ReservaCaixa
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdReservaCaixa { get; set; }

        public int IdCliente { get; set; }

        public string LoginUsuario { get; set; }

        public DateTime DataHoraReserva { get; set; }

        public string Situacao { get; set; }
    }
}
