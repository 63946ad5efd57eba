using System;
using System.Security.Cryptography;
using System.Drawing.Imaging;

using OBLEVO.Data.Business.Models;
using OBLEVO.Data.Business.Specs.CodigoDeBarras;
using OBLEVO.Entities.Models;


namespace OBLEVO.Data.Business.Specs
{
	/// <summary>
	/// Suggests a description for the client's next box; nothing is stored here, the caller reads
	/// Retorno after Executar.
	/// </summary>
	public class ObtemNovaCaixa: ISpec
	{
		public OBLEVO.Data.Business.Models.CaixaPossivel Retorno { get;set; }
		private Cliente Cliente { get; set; }
		private DocumentoBusiness repositorio { get; set; }
        private string LoginUsuario { get; set; }
        
		public ObtemNovaCaixa(Cliente cliente, DocumentoBusiness documentoBusiness, string loginUsuario)
		{
            this.Cliente = cliente;
            this.repositorio = documentoBusiness;
            this.LoginUsuario = loginUsuario;
		}

		public void Executar()
		{
            CaixaPossivel caixaPossivel = new CaixaPossivel();

            Caixa caixa = repositorio.ObtemMaiorCaixaDoCliente(this.Cliente);

            // The next number is the client's highest box number plus one, so "41" gives "Caixa
            // 42"; a client with no box yet gets "Caixa 1".
            caixaPossivel.Descricao = "Caixa " + ( (caixa == null ? 0 : caixa.NumeroCaixa) + 1 );

			this.Retorno = caixaPossivel;
		}		
	}

}
