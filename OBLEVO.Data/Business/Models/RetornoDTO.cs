/*
 * Call result with a message, an error flag, any payload object and an id.
 */
using System;

namespace OBLEVO.Data.Business.Models
{
    public class RetornoDTO
    {
        public string Mensagem { get; set; }
        public bool ExisteErro { get; set; }
        public object Dados { get; set; }
        public Int32 Id { get; set; }
    }
}
