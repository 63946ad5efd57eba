using OBLEVO.Data.Business.Models;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public partial class DocumentoBusiness
    {
        /// <summary>
        /// The filled descriptor values (CampoDocumento) of a document, with the descriptor names,
        /// in the order they were created. The list is new, so callers may add to it.
        /// </summary>
        private List<DescritorDTO> RetornaListaDescritoresPreenchidos(int idDocumento)
        {
            return new CampoDocumentoBusiness().ObtemTodosComIncludeDoDescritor(idDocumento)
                .OrderBy(c => c.IdCampoDocumento)
                .Select(c => new DescritorDTO
                {
                    idDescritor = c.IdDescritor,
                    NomeDescritor = c.Descritor.NomeDescritor,
                    ValorDescritor = c.ValorCampo,
                    TipoDescritor = (int)c.Descritor.TipoDadoDescritor,
                    TamanhoMaximo = c.Descritor.TamanhoMaximo
                })
                .ToList();
        }

        /// <summary>
        /// Removes the DocumentoDigital rows of an attachment file; the file itself is deleted by
        /// the caller.
        /// </summary>
        public void RemoverDocumentoDigital(string nomeArquivo)
        {
            var documentosDigitais = db.DocumentoDigital.Where(d => d.Arquivo == nomeArquivo).ToList();
            db.DocumentoDigital.RemoveRange(documentosDigitais);
            db.SaveChanges();
        }
    }
}
