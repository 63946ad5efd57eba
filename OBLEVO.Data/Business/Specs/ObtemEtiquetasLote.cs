using System.Linq;
using System.Text;
using System.Web;

namespace OBLEVO.Data.Business.Specs
{
    /// <summary>
    /// Etiquetas dos lotes das caixas caixaInicial a caixaFinal de um cliente, enviadas como anexo
    /// HTML. O template é a marcação de uma etiqueta, repetida e preenchida uma vez por lote:
    /// [%IMAGEM_BARCODE%] imagem do código de barras do lote; [%BARCODE%] texto do código;
    /// [%NUMERO_CAIXA%] número da caixa; [%NUMERO_LOTE%] número do lote; [%NOME_CLIENTE%] nome do
    /// cliente; [%NOME_SETOR%] nome do setor. Caixas que não existem são puladas. O lote sem
    /// código de barras recebe um novo, que é gravado nele.
    /// </summary>
    public class ObtemEtiquetasLote : ISpec
    {
        private string HtmlTemplate { get; set; }
        private int IdCliente { get; set; }
        private int IdSetor { get; set; }
        private int CaixaInicial { get; set; }
        private int CaixaFinal { get; set; }
        private HttpResponseBase Response { get; set; }

        public ObtemEtiquetasLote(string htmlTemplate, int idCliente, int idSetor, int caixaInicial, int caixaFinal, HttpResponseBase response)
        {
            HtmlTemplate = htmlTemplate;
            IdCliente = idCliente;
            IdSetor = idSetor;
            CaixaInicial = caixaInicial;
            CaixaFinal = caixaFinal;
            Response = response;
        }

        public void Executar()
        {
            var caixaBusiness = new CaixaBusiness();
            var loteBusiness = new LoteBusiness();
            var codeBarBusiness = new CodigoDeBarrasBusiness();
            string nomeCliente = new ClienteBusiness().ObterUm(IdCliente).NomeCliente;
            string nomeSetor = ObtemEtiquetasCaixas.ObtemNomeSetor(IdSetor);
            var etiquetas = new StringBuilder();

            for (int numeroCaixa = CaixaInicial; numeroCaixa <= CaixaFinal; numeroCaixa++)
            {
                var caixa = caixaBusiness.ObtemDeUmClientePorNumeroCaixa(IdCliente, numeroCaixa);
                if (caixa == null)
                    continue;

                foreach (var lote in caixa.Lote.OrderBy(l => l.IdLote))
                {
                    if (string.IsNullOrEmpty(lote.CodigoDeBarras))
                    {
                        lote.CodigoDeBarras = codeBarBusiness.ObterUmNovo();
                        loteBusiness.Salvar(lote);
                    }

                    etiquetas.Append(ObtemEtiquetasCaixas.PreencheEtiqueta(HtmlTemplate, lote.CodigoDeBarras, nomeCliente, nomeSetor, caixa.NumeroCaixa)
                        .Replace("[%NUMERO_LOTE%]", HttpUtility.HtmlEncode(lote.NumeroLote)));
                }
            }

            ObtemEtiquetasCaixas.EnviaEtiquetas(Response, "EtiquetaLote", etiquetas.ToString());
        }
    }
}
