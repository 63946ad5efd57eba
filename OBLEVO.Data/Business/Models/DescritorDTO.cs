/*
 * Carries one descriptor's name, value, required flag, type code and maximum length for transfer.
 */
namespace OBLEVO.Data.Business.Models
{
    public class DescritorDTO
    {
        public int idDescritor { get; set; }
        public string NomeDescritor { get; set; }
        public string ValorDescritor { get; set; }
        public bool Obrigatorio { get; set; }
        public int TipoDescritor { get; set; }
        public int TamanhoMaximo { get; set; }
    }
}
