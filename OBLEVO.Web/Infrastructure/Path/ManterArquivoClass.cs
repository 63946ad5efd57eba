using System.IO;
using System.Web;

namespace OBLEVO.Infrastructure.Path
{
    /// <summary>
    /// Names, checks and places the files kept in an upload folder.
    /// </summary>
    public class ManterArquivoClass
    {
        /// <summary>
        /// The name the file is stored under: the sent name without any client folder.
        /// </summary>
        public string RetornaNomeDoArquivo(string nomeArquivo, string pasta)
        {
            return System.IO.Path.GetFileName(nomeArquivo.Replace('\\', '/'));
        }

        public bool VerificaSeArquivoExiste(string nomeArquivo, string pasta)
        {
            return File.Exists(System.IO.Path.Combine(pasta, RetornaNomeDoArquivo(nomeArquivo, pasta)));
        }

        /// <summary>
        /// Creates the folder when missing and returns the full path to save the file to.
        /// </summary>
        public string RetornaPastaParaSalvar(string nomeArquivo, string pasta)
        {
            Directory.CreateDirectory(pasta);
            return System.IO.Path.Combine(pasta, nomeArquivo);
        }

        /// <summary>
        /// The content type of a stored file, or "" when it does not exist.
        /// </summary>
        public string RetornaInformacoesDoArquivo(string pasta, string nomeArquivo, out string caminhoCompleto)
        {
            caminhoCompleto = System.IO.Path.Combine(pasta, nomeArquivo ?? "");
            return File.Exists(caminhoCompleto) ? MimeMapping.GetMimeMapping(caminhoCompleto) : "";
        }
    }
}
