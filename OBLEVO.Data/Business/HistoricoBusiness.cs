/*
 * Keeps history entries, each tied to the user who made it, a kind of functionality and the id of
 * the record it concerns. Salvar takes the user from the current thread's principal name and
 * writes nothing when no user matches. VerificaDisponibilidadeDocumento finds the most recent
 * service order that holds a document and returns that order's newest history entry.
 */
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace OBLEVO.Data.Business
{
    public class HistoricoBusiness
    {
        IRepository<Historico> repositorio;

        public HistoricoBusiness()
        {
            repositorio = RepositoryFactory<Historico>.Criar();
        }

        public IEnumerable<Historico> ObterTodos()
        {
            // Loads the Usuario navigation with each entry.
            return repositorio.GetAll("Usuario");
        }

        public Historico ObterUm(int id)
        {
            return repositorio.Query(p => p.IdHistorico == id, "Usuario").SingleOrDefault();
        }

        public void Excluir(Historico entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(Historico.TiposDeFuncionalidades funcionalidade, int idRegistro, string campo, string valorCampo, string descricao)
        {
            Historico entity = new Historico();
            UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
            // Relies on Thread.CurrentPrincipal carrying the logged-in identity on this thread.
            var user = usuarioBusiness.ObterUsuarioPeloNome(Thread.CurrentPrincipal.Identity.Name);

            // When no user matches, the entry is dropped without any error.
            if (user != null)
            {
                entity.DataRegistroHistorico = DateTime.Now;
                entity.IdUsuario = user.Id;
                entity.IdTipoFuncionalidade = funcionalidade;
                entity.Campo = campo;
                entity.ValorCampo = valorCampo;
                entity.Descricao = descricao;
                // IdRegistroHistorico holds the id of the record concerned; it is read together
                // with IdTipoFuncionalidade to know which kind of record that id refers to.
                entity.IdRegistroHistorico = idRegistro;
                repositorio.Save(entity);
            }
        }
        public List<Usuario> ObtemTodosUsuarios()
        {
            UsuarioBusiness business = new UsuarioBusiness();
            var lista = business.ObterTodos();
            return lista.ToList<Usuario>();
        }
        public Historico VerificaDisponibilidadeDocumento(int idDocumento)
        {
            Historico historico = null;
            ItemOrdemServicoBusiness itemOrdemServicoBusiness = new ItemOrdemServicoBusiness();
            var itensDoDocumento = itemOrdemServicoBusiness.ObtemTodosItemDaOSDocumento(idDocumento);
            if (itensDoDocumento.Any())
            {
                // The item with the highest IdOrdemServico counts as the most recent order.
                var itemMaisRecente = itensDoDocumento.OrderByDescending(p => p.IdOrdemServico).FirstOrDefault();
                // The newest entry is the one with the highest IdHistorico among OrdemServico
                // entries for that order. The result stays null when the document is in no order
                // or the order has no history.
                var historicos = repositorio.Query(p => p.IdTipoFuncionalidade == Historico.TiposDeFuncionalidades.OrdemServico && p.IdRegistroHistorico == itemMaisRecente.IdOrdemServico, "Usuario").OrderByDescending(p => p.IdHistorico);
                historico = historicos.FirstOrDefault();
            }
            return historico;


        }
    }
}
