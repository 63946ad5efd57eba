/*
 * Flattens a document for transfer: its ids, its type description, its descriptor list, its box
 * and lot numbers, its loan state, its setor name, and flags for selection, attachment and purge.
 * The date is held as a string, the loan state as two integers, and NumeroLote as an int.
 */
using System;
using System.Collections.Generic;

namespace OBLEVO.Data.Business.Models
{
    public class DocumentoDTO
    {
        public int IdDocumento { get; set; }
        public string DescricaoDocumento { get; set; }
        public string DataDocumento { get; set; }
        public int SequencialDocumentoLote { get; set; }
        public Int32 IdTipoDocumento { get; set; }
        public string DescricaoTipoDocumento { get; set; }
        public List<DescritorDTO> Descritores { get; set; }
        public int Disponivel { get; set; }
        public int Emprestado { get; set; }
        public string EmprestadoCom { get; set; }
        public int NumeroCaixa { get; set; }
        public int NumeroLote { get; set; }
        public string CssTelaPesquisa { get; set; }
        public bool TemAnexo { get; set; }
        public string NomeSetor { get; set; }
        public bool Selecionado { get; set; }
        public bool JaFoiMarcadoParaExpurgo { get; set; }
        public string DetalheExpurgoDocumento { get; set; }
    }
}
