/*
 * Flattens a service order for transfer. The attendant, the requester, the setor and the client
 * each appear as a display string plus an id, and the status and next status are strings. The
 * items appear as ItemOrdemServicoDTO entries. The request date is required while the delivery
 * date may be null, and the delivery hour is held separately as a string.
 */
using System;
using System.Collections.Generic;
using OBLEVO.Entities;

namespace OBLEVO.Data.Business.Models
{
    public class OrdemServicoDTO
    {
        public Int32 IdOrdemServico { get; set; }
        public string AtendenteUser { get; set; }
        public string AtendenteUserId { get; set; }
        public string SolicitanteUser { get; set; }
        public string SolicitanteUserId { get; set; }
        public string NomeOrdemServico { get; set; }
        public string Setor { get; set; }
        public int IdSetor { get; set; }
        public string Cliente { get; set; }
        public int IdCliente { get; set; }
        public string StatusOrdemServico { get; set; }
        public string ProximoStatusOrdemServico { get; set; }
        public DateTime DataPedidoOrdemServico { get; set; }
        public DateTime? DataEntregaOrdemServico { get; set; }
        public string HoraEntregaOrdemServico { get; set; }
        public string TipoOrdemServico { get; set; }
        public List<ItemOrdemServicoDTO> ListaItens { get; set; }
        public string ObservacaoOrdemServico { get; set; }
    }
}
