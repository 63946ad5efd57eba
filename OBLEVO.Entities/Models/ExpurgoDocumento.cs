/*
 * Records a purge approval for one document. It holds the document's id as a plain int with no
 * navigation link, whether it was approved, the approving user's id as a string, and an approval
 * date that may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBLEVO.Entities.Models
{
    [Table("ExpurgoDocumento")]
    public class ExpurgoDocumento
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int IdExpurgoDocumento { get; set; }

        public int IdDocumento { get; set; }

        public bool AprovadoParaExpurgo { get; set; }

        public string IdUsuarioAprovacao { get; set; }
        
        public DateTime? DataAprovacao { get; set; }
    }
}
