/*
 * Exercises the data layer end to end with xUnit facts. Each fact builds its own rows through
 * Dados, whose random Sufixo keeps names apart. It then drives business classes, RepositoryFactory
 * repositories or a raw DataContext, and reads the result back through a fresh object so the check
 * sees what reached the database. The facts cover saving a detached copy over an existing key,
 * deleting by key alone, searching documents by descriptor values, the cap on the approved expurgo
 * list and rollback of a failed SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using OBLEVO.Data.Business;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using Xunit;

namespace OBLEVO.Tests
{
    /// <summary>
    /// The repository, the raw T-SQL and the transactions of the data layer, against PostgreSQL
    /// through the SQL Server stand-in.
    /// </summary>
    public class BancoDeDadosTests
    {
        [Fact]
        public void SalvarInsereLeComIncludesAtualizaUmaCopiaEExclui()
        {
            var dados = new Dados();
            var clienteBusiness = new ClienteBusiness();

            // ObterUmComIncludes loads the Mantenedora navigation, which the next assert reads. A
            // plain ObterUm is not relied on for that.
            var lido = clienteBusiness.ObterUmComIncludes(dados.Cliente.IdCliente);
            Assert.True(dados.Cliente.IdCliente > 0);
            Assert.Equal(dados.Mantenedora.NomeMantenedora, lido.Mantenedora.NomeMantenedora);

            // copia is a new, untracked object carrying the existing IdCliente, so Save must
            // update that row rather than insert one. The read on the next lines goes through a
            // new ClienteBusiness to see the stored name.
            var copia = new Cliente { IdCliente = lido.IdCliente, IdMantenedora = lido.IdMantenedora, NomeCliente = "Outro " + dados.Sufixo,
                EmailCliente = lido.EmailCliente, RazaoSocial = lido.RazaoSocial, CNPJ = lido.CNPJ, TelefoneEmpresarial = lido.TelefoneEmpresarial };
            RepositoryFactory<Cliente>.Criar().Save(copia);
            Assert.Equal("Outro " + dados.Sufixo, new ClienteBusiness().ObterUm(lido.IdCliente).NomeCliente);

            var setor = new Setor { NomeSetor = "Apagar", IdCliente = lido.IdCliente };
            var repositorio = RepositoryFactory<Setor>.Criar();
            repositorio.Save(setor);
            // The entity passed to Delete holds only the key, so deletion works from IdSetor
            // alone. The check uses a fresh repository.
            repositorio.Delete(new Setor { IdSetor = setor.IdSetor });
            Assert.False(RepositoryFactory<Setor>.Criar().Query(s => s.IdSetor == setor.IdSetor).Any());
        }

        [Fact]
        public void ConsultaDoRepositorioAceitaFiltrosEmMemoria()
        {
            var dados = new Dados();
            var idLote = dados.NovoLote();
            dados.NovoDocumento(idLote, "ana", "contrato");

            // The Cliente-role user comes from Dados.NovoUsuario, which grants it the setor. The
            // single document created above must survive these string and null filters.
            var documentos = new DocumentoBusiness().ObtemTodosDoClienteComInclude(dados.Cliente.IdCliente, dados.Setor.IdSetor.ToString(),
                dados.Cliente.IdCliente.ToString(), null, null, dados.NovoUsuario("Cliente").Id);

            Assert.Single(documentos);
        }

        [Fact]
        public void PesquisaPorDescritoresExigeTodosEIgnoraCaixa()
        {
            var dados = new Dados();
            var idLote = dados.NovoLote();
            var ana = dados.NovoDocumento(idLote, "Ana Souza", "contrato de aluguel", "CB" + dados.Sufixo);
            dados.NovoDocumento(idLote, "Ana Lima", "recibo");

            // Local helper: turns descriptor-id/value pairs into the dictionary
            // PesquisaDeDocumentos takes, keyed by the descriptor id as a string, and returns only
            // document ids.
            List<int> Pesquisa(params KeyValuePair<string, string>[] valores) =>
                new DocumentoBusiness().PesquisaDeDocumentos(dados.Cliente.IdCliente, dados.Setor.IdSetor,
                    dados.ClienteTipoDocumento.IdClienteTipoDocumento, "", valores.ToDictionary(v => v.Key, v => v.Value))
                    .Select(d => d.IdDocumento).ToList();
            KeyValuePair<string, string> Valor(Descritor d, string v) => new KeyValuePair<string, string>(d.IdDescritor.ToString(), v);

            // "ana" matches both "Ana Souza" and "Ana Lima", so matching ignores case and does not
            // need the whole value.
            Assert.Equal(2, Pesquisa(Valor(dados.Nome, "ana")).Count);
            // Both filters must hold: "Aluguel" matches only the first document's assunto.
            Assert.Equal(new[] { ana }, Pesquisa(Valor(dados.Nome, "ana"), Valor(dados.Assunto, "Aluguel")));
            // "99999" is the key Dados.NovoDocumento uses for its barcode argument, and only the
            // first document has one.
            Assert.Equal(new[] { ana }, Pesquisa(new KeyValuePair<string, string>("99999", "CB" + dados.Sufixo)));
            Assert.Empty(Pesquisa(Valor(dados.Nome, "ana"), Valor(dados.Assunto, "nada")));
        }

        [Fact]
        public void ListaDeExpurgoAprovadoTrazNoMaximoVinte()
        {
            var dados = new Dados();
            var documentoBusiness = new DocumentoBusiness();
            var ids = new List<int>();
            // 8 lots × 3 documents = 24 documents, more than the 20 expected, so the count shows a
            // cap rather than a full list.
            for (int lote = 0; lote < 8; lote++)
            {
                var idLote = dados.NovoLote();
                for (int i = 0; i < 3; i++)
                    ids.Add(dados.NovoDocumento(idLote, "doc " + lote + i, "x"));
            }
            documentoBusiness.EnviarDocumentosParaExpurgo(ids.ToArray());
            // Documents are first sent for expurgo and then approved by a Funcionário user; the
            // list at the end reads only approved ones.
            documentoBusiness.AprovarExpurgo(ids.ToArray(), dados.NovoUsuario("Funcionário").Id);

            Assert.Equal(20, new DocumentoBusiness().ObtemTodosDoClienteSetorAprovadosParaExpurgo(dados.Cliente.IdCliente, dados.Setor.IdSetor).Count);
        }

        [Fact]
        public void FalhaNoSaveChangesNaoDeixaNada()
        {
            var dados = new Dados();
            using (var db = new OBLEVO.Data.DataContext.DataContext())
            {
                db.Setor.Add(new Setor { NomeSetor = "Valido " + dados.Sufixo, IdCliente = dados.Cliente.IdCliente });
                // IdCliente -1 has no client, so SaveChanges fails on this row after the valid one
                // is queued in the same context.
                db.Setor.Add(new Setor { NomeSetor = "Sem cliente " + dados.Sufixo, IdCliente = -1 });
                Assert.Throws<DbUpdateException>(() => db.SaveChanges());
            }
            // A new context shows the valid setor was not written either, so the batch is
            // all-or-nothing.
            using (var db = new OBLEVO.Data.DataContext.DataContext())
                Assert.False(db.Setor.Any(s => s.NomeSetor == "Valido " + dados.Sufixo));
        }
    }
}
