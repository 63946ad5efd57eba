/*
 * Lists the client's boxes that can still take lots. A box is offered only when it is not closed
 * and holds fewer than three lots, and each one becomes a CaixaPossivel whose description states
 * its current lot count. The list is empty when no box qualifies.
 */
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using System.Drawing.Imaging;

using OBLEVO.Data.Business.Models;
using OBLEVO.Data.Business.Specs.CodigoDeBarras;
using OBLEVO.Entities.Models;


namespace OBLEVO.Data.Business.Specs
{
	public class ObterListaLotesECaixasComVagasDoCliente: ISpec
	{
		public IList<OBLEVO.Data.Business.Models.CaixaPossivel> Retorno { get;set; }
		private Cliente Cliente { get; set; }
		private DocumentoBusiness repositorio { get; set; }
		
		public ObterListaLotesECaixasComVagasDoCliente(Cliente cliente, DocumentoBusiness documentoBusiness)
		{
            this.Cliente = cliente;
            this.repositorio = documentoBusiness;
		}

		public void Executar()
		{
            List<OBLEVO.Data.Business.Models.CaixaPossivel> retorno = new List<OBLEVO.Data.Business.Models.CaixaPossivel>();

            IEnumerable<OBLEVO.Entities.Models.Caixa> caixas = repositorio.ObtemTodasCaixasDeUmCliente(this.Cliente);
            foreach(OBLEVO.Entities.Models.Caixa caixa in caixas) {

                if (!caixa.CaixaFechada)
                {

                    int qtd = caixa.Lote.Count;

                    // A box named X with 2 lots yields "X com 2 lotes"; at 3 lots it is left out.
                    if (qtd < 3)
                    {
                        // idCaixa receives the box number, not a separate key.
                        retorno.Add(new OBLEVO.Data.Business.Models.CaixaPossivel()
                        {
                            idCaixa = caixa.NumeroCaixa,
                            Descricao = caixa.NomeCaixa + " com " + qtd + " lotes"
                        });
                    }
                }
            }

			this.Retorno = retorno;
		}		
	}

}
