namespace OBLEVO.Data.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<DataContext.DataContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            // Automatic migrations may drop columns or tables, losing their data, when the model
            // changes.
            AutomaticMigrationDataLossAllowed = true;
        }

        /// <summary>
        /// Runs after every migration: the entities mapped to SQL views are views, not tables, and
        /// a new database gets the roles and the administrator.
        /// </summary>
        protected override void Seed(DataContext.DataContext context)
        {
            foreach (var view in Views)
            {
                context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction,
                    "IF OBJECT_ID(N'dbo." + view.Key + "', N'U') IS NOT NULL DROP TABLE dbo." + view.Key);
                context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction,
                    "IF OBJECT_ID(N'dbo." + view.Key + "', N'V') IS NOT NULL DROP VIEW dbo." + view.Key);
                context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction,
                    "CREATE VIEW dbo." + view.Key + " AS " + view.Value);
            }
            new DataContext.DataContext.ApplicationDbInitializer().Semear(context);
        }

        private static readonly System.Collections.Generic.Dictionary<string, string> Views = new System.Collections.Generic.Dictionary<string, string>
        {
            // One row per client: its box number range and box count.
            ["vw_dados_cliente"] = @"SELECT c.IdCliente, c.NomeCliente, ISNULL(MIN(cx.NumeroCaixa), 0) AS MenorCaixa,
                ISNULL(MAX(cx.NumeroCaixa), 0) AS MaiorCaixa, COUNT(cx.IdCaixa) AS quantidadeCaixas
                FROM Cliente c LEFT JOIN Caixa cx ON cx.IdCliente = c.IdCliente
                GROUP BY c.IdCliente, c.NomeCliente",
            // One row per document that is not purged, with its client, sector, lot and box.
            ["vw_inventario_cliente"] = @"SELECT d.IdDocumento, c.IdMantenedora, d.IdCliente AS idCliente, ISNULL(d.IdSetor, 0) AS IdSetor,
                d.IdLote, l.IdCaixa, c.NomeCliente, ISNULL(s.NomeSetor, '') AS NomeSetor, d.DescricaoDocumento,
                d.DataCriacaoDocumento, l.NumeroLote, CAST(cx.NumeroCaixa AS varchar(20)) AS NumeroCaixaCliente
                FROM Documento d INNER JOIN Cliente c ON c.IdCliente = d.IdCliente
                INNER JOIN Lote l ON l.IdLote = d.IdLote INNER JOIN Caixa cx ON cx.IdCaixa = l.IdCaixa
                LEFT JOIN Setor s ON s.IdSetor = d.IdSetor
                WHERE d.Expurgado = 0",
            // One row per lot of each box, with the count of its documents that are not purged.
            ["vw_resumo_cliente"] = @"SELECT cx.IdCaixa, cx.IdCliente, l.IdLote, CAST(cx.NumeroCaixa AS bigint) AS NumeroCaixaCliente,
                CAST(l.NumeroLote AS int) AS NumeroLote, COUNT(d.IdDocumento) AS TotalDocumentos
                FROM Caixa cx INNER JOIN Lote l ON l.IdCaixa = cx.IdCaixa
                LEFT JOIN Documento d ON d.IdLote = l.IdLote AND d.Expurgado = 0
                GROUP BY cx.IdCaixa, cx.IdCliente, l.IdLote, cx.NumeroCaixa, l.NumeroLote",
            // The count of service orders in each status.
            ["vw_ordemDeSericoPorTipo"] = @"SELECT StatusOrdemServico, COUNT(*) AS Quantidade
                FROM OrdemServico GROUP BY StatusOrdemServico"
        };
    }
}
