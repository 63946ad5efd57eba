/*
 * Serves report data from database views and streams the inventory report as an .xlsx download.
 * Inventory rows come from a DataContext kept for the object's lifetime and are filtered by
 * maintainer, client and sector ids, where a zero id stops the filtering at that level. The Excel
 * path reuses that list and builds a one-sheet workbook in memory, with a header row and one
 * inline-text row per record. It writes the bytes to the HTTP response and ends it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models.Views;
using OBLEVO.Repository.Interfaces;
using OBLEVO.Data.DataContext;
using OBLEVO.Entities.Models;
using System.Data;
using System.IO;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using System.Web;

namespace OBLEVO.Data.Business
{
    public class ViewsBusiness
    {
        /// <summary>
        /// Repository for the service-order-by-type view, created by the factory apart from db.
        /// </summary>
        private IRepository<OrdemDeServicoPorTipo> repositorioOSPorTipo;

        /// <summary>
        /// One context per instance, queried directly for the inventory and client summary views.
        /// </summary>
        private DataContext.DataContext db;

        /// <summary>
        /// Column letters for the six report columns; CreateContentRow reads indexes 0 to 5, so
        /// every row gets exactly six cells.
        /// </summary>
        private string[] headerColumns = { "A", "B", "C", "D", "E", "F" };

        public ViewsBusiness()
        {
            repositorioOSPorTipo = RepositoryFactory<OrdemDeServicoPorTipo>.Criar();
            db = new DataContext.DataContext();
        }

        public List<OrdemDeServicoPorTipo> ObterOrdemDeServicoPorTipo()
        {
            return repositorioOSPorTipo.GetAll().OrderBy(p => p.StatusOrdemServico).ToList();
        }

        public object ObterDadosRelatorioInventario(int idMantenedora, int idCliente, int idSetor)
        {
            // Filters cascade, so the first zero id means "all" and ids after it are ignored: (3,
            // 0, 9) returns every row of maintainer 3, with sector 9 unused. Every branch sorts by
            // client, sector, box and lot.
            if (idMantenedora == 0)
            {
                var lista = db.RelatorioInventarioCliente.OrderBy(i => i.NomeCliente).ThenBy(i => i.NomeSetor).ThenBy(i => i.NumeroCaixaCliente).ThenBy(i => i.NumeroLote);

                return lista.ToList();
            }
            else if (idCliente == 0)
            {
                var lista = db.RelatorioInventarioCliente.Where(i => i.IdMantenedora == idMantenedora).OrderBy(i => i.NomeCliente).ThenBy(i => i.NomeSetor).ThenBy(i => i.NumeroCaixaCliente).ThenBy(i => i.NumeroLote);

                return lista.ToList();
            }
            else if (idSetor == 0)
            {
                var lista = db.RelatorioInventarioCliente.Where(i => i.IdMantenedora == idMantenedora && i.idCliente == idCliente).OrderBy(i => i.NomeCliente).ThenBy(i => i.NomeSetor).ThenBy(i => i.NumeroCaixaCliente).ThenBy(i => i.NumeroLote);

                return lista.ToList();
            }
            else
            {
                var lista = db.RelatorioInventarioCliente.Where(i => i.IdMantenedora == idMantenedora && i.idCliente == idCliente && i.IdSetor == idSetor).OrderBy(i => i.NomeCliente).ThenBy(i => i.NomeSetor).ThenBy(i => i.NumeroCaixaCliente).ThenBy(i => i.NumeroLote);

                return lista.ToList();
            }
        }

        public string ObterDadosRelatorioInventarioExcel(int idMantenedora, int idCliente, int idSetor, HttpResponseBase response)
        {
            // The cast relies on every branch above returning ToList over the inventory view.
            List<RelatorioInventarioCliente> lista = (List<RelatorioInventarioCliente>)ObterDadosRelatorioInventario(idMantenedora, idCliente, idSetor);

            DataTable dtRelatorioInventario = ConvertToDataTable(lista);

            // The export writes the file straight into the response and returns an empty string.
            return ExportDataSetToExcel(lista, "attachment;filename=" + "Inventario" + "_" + DateTime.Now.ToString("ddMMyyyy_HHmm") + ".xlsx;", response);
        }

        /// <summary>
        /// The view has one row per lot but is keyed on IdCaixa, so it is read untracked; a
        /// tracked query would repeat the box's first row for each of its lots.
        /// </summary>
        public List<ResumoCliente> ObterRelatorioResumoCliente(int idCliente)
        {
            return db.ResumoCliente.AsNoTracking().Where(r => r.IdCliente == idCliente).OrderBy(r => r.NumeroCaixaCliente).ThenBy(r => r.NumeroLote).ToList();
        }

        /// <summary>
        /// The inventory view has no document-type column, so idClienteTipoDocumento does not
        /// filter and the export is that of the other three filters.
        /// </summary>
        public string ObterDadosRelatorioInventarioExcel(int idMantenedora, int idCliente, int idSetor, int idClienteTipoDocumento, HttpResponseBase response)
        {
            return ObterDadosRelatorioInventarioExcel(idMantenedora, idCliente, idSetor, response);
        }

        /// <summary>
        /// Builds one column per property of T through TypeDescriptor. Nullable types are unwrapped
        /// because a DataColumn cannot take Nullable&lt;T&gt;, so an int? property gives an Int32
        /// column. Null values are stored as DBNull.
        /// </summary>
        public DataTable ConvertToDataTable<T>(IList<T> data)
        {
            PropertyDescriptorCollection properties =
               TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            foreach (PropertyDescriptor prop in properties)
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                foreach (PropertyDescriptor prop in properties)
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }

        public string ExportDataSetToExcel(List<OBLEVO.Entities.Models.Views.RelatorioInventarioCliente> lista, string filename, HttpResponseBase response)
        {
            // Clear drops any buffered output so only the workbook reaches the client, and the
            // headers are set before any bytes are written.
            response.Clear();
            response.Charset = "";
            response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            // The download name is built here from the current time in day-month-year_hour-minute
            // form.
            response.AddHeader("Content-Disposition", "attachment;filename=" + "Relatorio_inventario" + "_" + DateTime.Now.ToString("ddMMyyyy_HHmm") + ".xlsx;");

            // The package is written into memory and must be closed before ToArray so its parts
            // are flushed into the stream.
            using (MemoryStream workStream = new MemoryStream())
            using (var document = SpreadsheetDocument.Create(workStream, SpreadsheetDocumentType.Workbook))
            {
                var workbookpart = document.AddWorkbookPart();
                workbookpart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();

                //Add Part; this creates a tab
                var worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
                // The worksheet starts with an empty SheetData, fetched back below so rows can be
                // appended to it.
                worksheetPart.Worksheet = new Worksheet(new SheetData());
                SheetData sheetData;

                // The Sheets element lists the workbook's tabs; the single Sheet entry is added
                // after the rows.
                Sheets sheets = document.WorkbookPart.Workbook.
                    AppendChild<Sheets>(new Sheets());

                sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                var headerRow = CreateContentRow(1, "Cliente", "Setor", "Lote", "Caixa", "Documento", "Data da Criação");
                sheetData.AppendChild(headerRow);

                // Row 1 holds the header, so data rows start at 2; the same number goes into each
                // cell reference.
                var index = 2;

                Row detailRow;

                foreach (RelatorioInventarioCliente regInventario in lista)
                {
                    // Only the exact-case tags <B>, </B> and <BR /> are stripped from the
                    // description; the date is written as text, day/month/year with a 24-hour
                    // time.
                    detailRow = CreateContentRow(index, regInventario.NomeCliente, regInventario.NomeSetor, regInventario.NumeroLote, regInventario.NumeroCaixaCliente, regInventario.DescricaoDocumento.Replace("<B>", "").Replace("</B>", "").Replace("<BR />", ""), regInventario.DataCriacaoDocumento.ToString("dd/MM/yyyy HH:mm:ss"));
                    index++;
                    sheetData.AppendChild(detailRow);
                }
                // The Sheet points to the worksheet part by its relationship id; SheetId 1 because
                // it is the only tab.
                Sheet sheet = new Sheet() { Id = document.WorkbookPart.
                    GetIdOfPart(worksheetPart), SheetId = 1, Name = "Planilha" };
                sheets.Append(sheet);

                workbookpart.Workbook.Save();

                // Closing flushes the package into workStream; reading the array before this would
                // give an incomplete file.
                document.Close();

                response.BinaryWrite(workStream.ToArray());
                response.End();
                response.Flush();
            }

            return "";

        }

        private Row CreateContentRow(int index, string cliente, string setor, string lote, string caixa, string documento, string dataDocumento)
        {
            var row = new Row();
            // RowIndex has to agree with the number in each cell reference of the row.
            row.RowIndex = (UInt32)index;

            var cell = CreateTextCell(headerColumns[0], cliente, index);
            row.AppendChild(cell);
            row.AppendChild(CreateTextCell(headerColumns[1], setor, index));
            row.AppendChild(CreateTextCell(headerColumns[2], lote, index));
            row.AppendChild(CreateTextCell(headerColumns[3], caixa, index));
            row.AppendChild(CreateTextCell(headerColumns[4], documento, index));
            row.AppendChild(CreateTextCell(headerColumns[5], dataDocumento, index));

            return row;
        }

        /// <summary>
        /// Inline strings keep the text inside the cell, so no shared-string part is needed; column
        /// "C" with index 4 gives reference "C4".
        /// </summary>
        private Cell CreateTextCell(string header, string text, int index)
        {
            var cell = new Cell();
            cell.DataType = CellValues.InlineString;
            cell.CellReference = header + index;
            var inlineString = new InlineString();
            var t = new Text();
            t.Text = text;

            inlineString.AppendChild(t);
            cell.AppendChild(inlineString);
            return cell;
        }

    }
}
