/*
 * Manages boxes (Caixa) and per-user reservations of box numbers. Generic reads and saves go
 * through two repositories from RepositoryFactory, while the client-scoped lookups query a
 * DataContext that the instance creates for itself. An entity can therefore be loaded through one
 * and saved through the other, as the barcode update does. Next-number reservation reads both the
 * existing boxes and the NumeracaoSequencialCaixa table and writes a new reservation row. The
 * lookups for structures, warehouses and clients delegate to their own business classes.
 */
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class CaixaBusiness
    {
        IRepository<Caixa> repositorio;
        IRepository<NumeracaoSequencialCaixa> repositorioSequencialCaixa;
        /// <summary>
        /// The instance creates this context for itself, and the client-scoped queries below use it
        /// for as long as the instance lives.
        /// </summary>
        DataContext.DataContext db;
        public CaixaBusiness()
        {
            this.repositorio = RepositoryFactory<Caixa>.Criar();
            this.repositorioSequencialCaixa = RepositoryFactory<NumeracaoSequencialCaixa>.Criar();
            this.db = new DataContext.DataContext(); 
        }

        public IEnumerable<Caixa> ObterTodos()
        {
            return repositorio.GetAll().OrderBy(p => p.NomeCaixa);
        }

        public Caixa ObterUm(int id)
        {
            return repositorio.Query(p => p.IdCaixa == id).SingleOrDefault();
        }

        public void Excluir(Caixa entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(Caixa entity)
        {
            repositorio.Save(entity);
        }

        public Caixa ObterUmComIncludes(int id)
        {
            return repositorio.Query(p => p.IdCaixa == id, "EstruturaFisica", "Galpao", "Cliente").SingleOrDefault();
        }

        public Caixa ObterUmPeloNumeroComIncludes(int numero)
        {
            // NumeroCaixa is only unique per client; if two clients share a number, the first
            // box found is returned.
            return repositorio.Query(p => p.NumeroCaixa == numero, "EstruturaFisica", "Galpao", "Cliente").FirstOrDefault();
        }

        public List<Caixa> ObtemTodosComInclude()
        {
            // Also includes each client's Mantenedora, and sorts by NomeCaixa before turning the
            // result into a list.
            var lista = repositorio.GetAll("EstruturaFisica", "Galpao", "Cliente", "Cliente.Mantenedora").OrderBy(p => p.NomeCaixa);           
            return lista.ToList();
        }
        public List<EstruturaFisica> ObtemTodasEstruturasFisicas()
        {
            var instanciaEstruturaFisicaBusiness = new EstruturaFisicaBusiness();
            var lista = instanciaEstruturaFisicaBusiness.ObterTodos();
            return lista.ToList();
        }

        public List<Galpao> ObtemTodosGalpoes()
        {
            var instanciaGalpaoBusiness = new GalpaoBusiness();
            var lista = instanciaGalpaoBusiness.ObterTodos();
            return lista.ToList();
        }

        public List<Cliente> ObterTodosClientes()
        {
            var instanciaClienteBusiness = new ClienteBusiness();
            var lista = instanciaClienteBusiness.ObterTodos();
            return lista.ToList();
        }

        internal IEnumerable<Caixa> ObtemTodosDeUmCliente(Cliente cliente)
        {
            // Loads each box's Lote along with it; a client with no boxes gives an empty list.
            var caixas = db.Caixa.Include("Lote").Where(c => c.IdCliente == cliente.IdCliente);
            return caixas.ToList();
        }

        public Caixa ObtemDeUmClientePorNumeroCaixa(int idCliente, int NumeroCaixa)
        {
            var caixas = db.Caixa.Include("Cliente").Include("Cliente.Mantenedora").Include("Galpao").Include("Lote").Where(c => c.IdCliente == idCliente && c.NumeroCaixa == NumeroCaixa);
            // All matches are loaded into a list before the first is taken; returns null when the
            // client has no box with that number.
            return caixas.ToList().FirstOrDefault();
        }

        internal Caixa MaiorDeUmCliente(Cliente cliente)
        {
            // Sorted by highest NumeroCaixa first, so the result is the client's largest-numbered
            // box, or null when it has none.
            var caixas = db.Caixa.Where(c => c.IdCliente == cliente.IdCliente).OrderByDescending(c => c.NumeroCaixa);
            return caixas.FirstOrDefault();
        }

        internal long ObterProximaCaixa(Cliente cliente, string loginUsuario)
        {

            // Verificar se tem caixa na tabela de Numeração Sequencial Caixa para este usuário e este cliente
            var numeracao = repositorioSequencialCaixa.Query(p => p.IdCliente == cliente.IdCliente && p.LoginUsuario == loginUsuario).OrderByDescending(o => o.NumeroCaixa).FirstOrDefault();
            // A user who already holds a reservation for this client gets its number back, and
            // nothing new is written. If the user holds several, the largest one is returned.
            if (numeracao != null)
            { 
                return numeracao.NumeroCaixa;
            }

            // The next number is one past the client's largest box or the largest number other
            // users reserved for it, or 1 when there is neither.
            var caixa = repositorio.Query(p => p.IdCliente == cliente.IdCliente).OrderByDescending(o => o.NumeroCaixa).FirstOrDefault();
            // Counts reservations held by any user for this client, not only the current one.
            var reservada = repositorioSequencialCaixa.Query(p => p.IdCliente == cliente.IdCliente).OrderByDescending(o => o.NumeroCaixa).FirstOrDefault();
            // Incrementa o número da caixa (caixa++)
            int proximoNumero = (int)System.Math.Max(caixa != null ? caixa.NumeroCaixa : 0, reservada != null ? reservada.NumeroCaixa : 0) + 1;
            numeracao = new NumeracaoSequencialCaixa() { LoginUsuario = loginUsuario, IdCliente = cliente.IdCliente, NumeroCaixa = proximoNumero };
            repositorioSequencialCaixa.Save(numeracao);

            // On this first call the reservation is stored but 0 is returned. A later call for the
            // same user and client returns the stored number from the branch above.
            return 0;
        }


        public void AtualizaCodigoDeBarrasCaixa(int idCliente, int numCaixa, string codigoBarras)
        {
            // If no box matches, caixa is null and the assignment below throws a
            // NullReferenceException.
            var caixa = ObtemDeUmClientePorNumeroCaixa(idCliente, numCaixa);
            caixa.CodigoDeBarras = codigoBarras;
            Salvar(caixa);
        }

        public string ChamaProcedureDeCriacaoDeCaixas(int idCliente,
   int idGalpao,
   int caixaInicial,
   int caixaFinal,
   int idEstruturaFisica)
        {
            return "OK";
        }
    }
}
