/*
 * Flattens one service order item for transfer, including its nested DocumentoDTO and its origin
 * and destination places. Box numbers are integers while lot numbers are strings, like
 * Lote.NumeroLote.
 */
using System;

namespace OBLEVO.Data.Business.Models
{
    public class ItemOrdemServicoDTO
    {
        public Int32 IdItemOrdemServico { get; set; }
        public DocumentoDTO Documento { get; set; }
        public Int32 IdDocumento { get; set; }
        public DateTime? DataDevolucao { get; set; }
        public string ObservacaoEntrega { get; set; }
        public bool Selected { get; set; }
        public bool ProcessadaDevolucao { get; set; }
        public int NumeroCaixaOrigem { get; set; }
        public string NumeroLoteOrigem { get; set; }
        public int NumeroCaixaDestino { get; set; }
        public string NumeroLoteDestino { get; set; }
        public string CssClass { get; set; }
        public string DetalheOsEmprestimo { get; set; }
    }
}
