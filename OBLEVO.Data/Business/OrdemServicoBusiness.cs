/*
 * Reads, creates and advances service orders (OrdemServico). Reads go through a generic repository
 * with dotted include paths, or through a separate DataContext for the DTO listings, and the
 * results become OrdemServicoDTO objects whose items carry documents reloaded with their
 * descriptors. A user's first document opens a new order in an edit state, and later documents
 * join the user's newest order in either edit state. Status changes follow two sequences, one from
 * EmEdicao and one from EmEdicaoDevolucao, and GetProximoStatus mirrors the advancing switch in
 * AtualizarStatusOS. Reaching Entregue or ProcessadaDevolucao records a billing entry through
 * FaturaBusiness sized by the item count. Return steps mark documents available, while finishing
 * an order marks them unavailable.
 */
using OBLEVO.Data.Business.Models;
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace OBLEVO.Data.Business
{
    public class OrdemServicoBusiness
    {
        #region Propriedade
        /// <summary>
        /// Generic repository used by most order reads and by every order save and delete in this
        /// class. Query and GetAll take the navigation paths to load as dotted strings.
        /// </summary>
        private OBLEVO.Repository.Interfaces.IRepository<OrdemServico> repositorio;
        /// <summary>
        /// Separate context used only by RecuperarItensOSPorUsuario and RecuperarItensOSPorCliente
        /// for LINQ queries with Include.
        /// </summary>
        private DataContext.DataContext db;
        #endregion Propriedade

        /// <summary>
        /// Each instance gets its repository from RepositoryFactory and a new DataContext of its
        /// own.
        /// </summary>
        public OrdemServicoBusiness()
        {
            repositorio = RepositoryFactory<OrdemServico>.Criar();
            db = new DataContext.DataContext();
        }

        #region Métodos
        /// <summary>
        /// Every order, with requester, attendant and client loaded, sorted by NomeOrdemServico.
        /// ObtemTodasOrdemServicos returns this same list.
        /// </summary>
        public IEnumerable<OrdemServico> ObterTodosEspecificosComIncludes()
        {
            var lista = repositorio.GetAll("SolicitanteUser",
                                            "AtendenteUser",
                                            "Cliente");
            return lista.OrderBy(p => p.NomeOrdemServico);
        }

        /// <summary>
        /// Same filter as the string overload: orders requested by idUsuario that are EmEdicao or
        /// EntregueParaMantenedora. This one loads the items and their documents instead of the
        /// users and client.
        /// </summary>
        public IEnumerable<OrdemServico> ObterTodosEspecificosComIncludes(bool obterEspecificos, string idUsuario)
        {
            var lista = repositorio.Query(p => p.SolicitanteUserId == idUsuario && (p.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmEdicao || p.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EntregueParaMantenedora),
                                          "ItemOrdemServico", "ItemOrdemServico.Documento");
            return lista.OrderBy(p => p.NomeOrdemServico);
        }

        /// <summary>
        /// Orders of idUsuario that are still in edit or already EntregueParaMantenedora, with
        /// requester, attendant and client loaded, sorted by name.
        /// </summary>
        public IEnumerable<OrdemServico> ObterTodosEspecificosComIncludes(string idUsuario)
        {
            var lista = repositorio.Query(p => p.SolicitanteUserId == idUsuario && (p.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmEdicao || p.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EntregueParaMantenedora),
                                           "SolicitanteUser",
                                           "AtendenteUser",
                                           "Cliente");
            return lista.OrderBy(p => p.NomeOrdemServico);
        }

        /// <summary>
        /// One order with its items and their documents, or null for an unknown id. Excluir,
        /// FinalizarOsPedido and ProcessarBaixaOS read items and documents through it, so they rely
        /// on these two include paths.
        /// </summary>
        public OrdemServico ObterUm(int id)
        {
            OrdemServico entity = repositorio.Query(p => p.IdOrdemServico == id, "ItemOrdemServico", "ItemOrdemServico.Documento").SingleOrDefault();
            return entity;
        }

        /// <summary>
        /// Loads the full graph for display: client with Cliente.Mantenedora and address, sector,
        /// requester, and for each item its document with client, sector, batch and box, and field
        /// values with descriptors. Returns null when no order has the id.
        /// </summary>
        public OrdemServico ObterUmComIncludes(int id)
        {
            OrdemServico entity = repositorio.Query(p => p.IdOrdemServico == id, "Cliente",
                                                                                "Cliente.Mantenedora",
                                                                                "Cliente.Endereco",
                                                                                "Setor",
                                                                                "SolicitanteUser",
                                                                                "ItemOrdemServico",
                                                                                "ItemOrdemServico.Documento",
                                                                                "ItemOrdemServico.Documento.Cliente",
                                                                                "ItemOrdemServico.Documento.Setor",
                                                                                "ItemOrdemServico.Documento.Lote",
                                                                                "ItemOrdemServico.Documento.Lote.Caixa",
                                                                                "ItemOrdemServico.Documento.CampoDocumento",
                                                                                "ItemOrdemServico.Documento.CampoDocumento.Descritor").SingleOrDefault();
            return entity;
        }

        /// <summary>
        /// Same graph minus Cliente.Mantenedora, and TipoOrdemServico must also equal tipo. An
        /// existing id of the other type therefore yields null.
        /// </summary>
        public OrdemServico ObterUmComIncludes(int id, OrdemServico.TiposOrdemServicos tipo)
        {
            OrdemServico entity = repositorio.Query(p => p.IdOrdemServico == id && p.TipoOrdemServico == tipo, "Cliente",
                                                                                "Cliente.Endereco",
                                                                                "Setor",
                                                                                "SolicitanteUser",
                                                                                "ItemOrdemServico",
                                                                                "ItemOrdemServico.Documento",
                                                                                "ItemOrdemServico.Documento.Cliente",
                                                                                "ItemOrdemServico.Documento.Setor",
                                                                                "ItemOrdemServico.Documento.Lote",
                                                                                "ItemOrdemServico.Documento.Lote.Caixa",
                                                                                "ItemOrdemServico.Documento.CampoDocumento",
                                                                                "ItemOrdemServico.Documento.CampoDocumento.Descritor").SingleOrDefault();
            return entity;
        }

        /// <summary>
        /// Builds the detail DTO, including each item's return fields: return date, origin and
        /// destination box and batch, and loan note. Unlike PreencherOrdemDeServicoDTO,
        /// StatusOrdemServico holds the enum member name rather than its Display name, and
        /// processed items get CssClass documento-processado.
        /// </summary>
        public OrdemServicoDTO ObterUmDTO(int id, OrdemServico.TiposOrdemServicos tipo)
        {
            OrdemServicoDTO ordemServicoDTO = new OrdemServicoDTO();
            OrdemServico ordemServico = this.ObterUmComIncludes(id, tipo);
            DocumentoBusiness docBusiness = new DocumentoBusiness();

            // Null when no order of this type has the id; the order must have a client, or reading
            // its fields throws.
            if (ordemServico == null)
                return null;
            ordemServicoDTO = new OrdemServicoDTO()
            {
                IdOrdemServico = ordemServico.IdOrdemServico,
                NomeOrdemServico = ordemServico.NomeOrdemServico,
                IdCliente = ordemServico.Cliente.IdCliente,
                Cliente = ordemServico.Cliente.NomeCliente,
                StatusOrdemServico = ordemServico.StatusOrdemServico.ToString(),
                ListaItens = new List<ItemOrdemServicoDTO>()
            };
            foreach (var item in ordemServico.ItemOrdemServico)
            {
                ordemServicoDTO.ListaItens.Add(new ItemOrdemServicoDTO()
                {
                    IdItemOrdemServico = item.IdItemOrdemServico,
                    IdDocumento = item.IdDocumento,
                    Documento = docBusiness.ObterDocumentoComDescritores(item.IdDocumento),
                    DataDevolucao = item.DataDevolucao,
                    ObservacaoEntrega = item.ObservacaoEntrega,
                    ProcessadaDevolucao = item.ProcessadaDevolucao,
                    NumeroCaixaOrigem = item.NumeroCaixaOrigem,
                    NumeroLoteOrigem = item.NumeroLoteOrigem,
                    NumeroCaixaDestino = item.NumeroCaixaDestino,
                    NumeroLoteDestino = item.NumeroLoteDestino,
                    DetalheOsEmprestimo =  item.DetalheOsEmprestimo,
                    CssClass = item.ProcessadaDevolucao ? "documento-processado" : ""
                });
            }

            return ordemServicoDTO;
        }

        /// <summary>
        /// Returns the first order matching requester, type and status, with no OrderBy deciding
        /// which one comes first among several. When none matches, PreencherOrdemDeServicoDTO turns
        /// the null into an empty DTO, so this never returns null.
        /// </summary>
        public OrdemServicoDTO RecuperarItensOSPorUsuario(string idUsuario, OrdemServico.TiposOrdemServicos tipoOS, OrdemServico.StatusOrdemServicos statusInicial)
        {
            DocumentoBusiness docBusiness = new DocumentoBusiness();

            var query = this.db.OrdemServico.Include("ItemOrdemServico")
                                              .Include("ItemOrdemServico.Documento")
                                              .Where(o => o.SolicitanteUserId == idUsuario
                                                    && o.TipoOrdemServico == tipoOS
                                                    && o.StatusOrdemServico == statusInicial);

            var os = query.FirstOrDefault();

            return PreencherOrdemDeServicoDTO(docBusiness, os);
        }

        //  Obter itens da OS pela mantenedora
        public List<OrdemServicoDTO> RecuperarItensOSPorCliente(int idMantenedora, int idCliente, int idSetor)
        {
            DocumentoBusiness docBusiness = new DocumentoBusiness();

            // The zero checks run in this order, so a zero idMantenedora ignores idCliente and
            // idSetor. Example: (5, 0, 3) lists orders of every client whose IdMantenedora is 5,
            // and sector 3 is not applied.
            if (idMantenedora == 0)
            {
                // With no maintainer, orders of every client are listed, and EmEdicao is not among
                // the statuses here, unlike the other three branches. All branches sort by newest
                // request first.
                var queryOSMantenedora = this.db.OrdemServico.Include("ItemOrdemServico")
                                                             .Include("ItemOrdemServico.Documento")
                                                             .Include("Cliente")
                                                             .Where(o => o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente ||
                                                                        o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmAnalise ||
                                                                        o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.Separando||
                                                                        o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.AguardandoDevolucaoNaMantenedora||
                                                                        o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EntregueParaMantenedora||
                                                                        o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.DevolvidoParaMantenedora).OrderByDescending(o => o.DataPedidoOrdemServico);

                var listaOSMantenedora = new List<OrdemServicoDTO>();

                // Each order becomes a DTO through PreencherOrdemDeServicoDTO, which reloads every
                // item's document, so the number of lookups grows with orders times items.
                foreach (var os in queryOSMantenedora)
                {
                    listaOSMantenedora.Add(PreencherOrdemDeServicoDTO(docBusiness, os));
                }

                return listaOSMantenedora;
            }
            else if (idCliente == 0)
            {
                // Orders of all clients whose IdMantenedora matches, in any of the seven listed
                // statuses.
                var queryOSMantenedora = this.db.OrdemServico.Include("ItemOrdemServico")
                                                              .Include("ItemOrdemServico.Documento")
                                                              .Include("Cliente")
                                                              .Where(o => o.Cliente.IdMantenedora == idMantenedora &&
                                                                    (o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmEdicao ||
                                                                     o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente ||
                                                                     o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmAnalise ||
                                                                     o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.Separando ||
                                                                     o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.AguardandoDevolucaoNaMantenedora ||
                                                                     o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EntregueParaMantenedora ||
                                                                     o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.DevolvidoParaMantenedora)).OrderByDescending(o => o.DataPedidoOrdemServico);

                var listaOSMantenedora = new List<OrdemServicoDTO>();

                foreach (var os in queryOSMantenedora)
                {
                    listaOSMantenedora.Add(PreencherOrdemDeServicoDTO(docBusiness, os));
                }

                return listaOSMantenedora;
            }
            else if (idSetor == 0)
            {
                // Orders of one client across all its sectors.
                var queryOSMantenedora = this.db.OrdemServico.Include("ItemOrdemServico")
                                                              .Include("ItemOrdemServico.Documento")
                                                              .Include("Cliente")
                                                              .Where(o => o.IdCliente == idCliente &&
                                                                         (o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmEdicao ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmAnalise ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.Separando ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.AguardandoDevolucaoNaMantenedora ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EntregueParaMantenedora ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.DevolvidoParaMantenedora)).OrderByDescending(o => o.DataPedidoOrdemServico);

                var listaOSMantenedora = new List<OrdemServicoDTO>();

                foreach (var os in queryOSMantenedora)
                {
                    listaOSMantenedora.Add(PreencherOrdemDeServicoDTO(docBusiness, os));
                }

                return listaOSMantenedora;
            }
            else
            {
                // Orders of one client restricted to one sector.
                var queryOSMantenedora = this.db.OrdemServico.Include("ItemOrdemServico")
                                                              .Include("ItemOrdemServico.Documento")
                                                              .Include("Cliente")
                                                              .Where(o => o.IdCliente == idCliente &&
                                                                          o.IdSetor == idSetor &&
                                                                         (o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmEdicao ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmAnalise ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.Separando ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.AguardandoDevolucaoNaMantenedora ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EntregueParaMantenedora ||
                                                                          o.StatusOrdemServico == OrdemServico.StatusOrdemServicos.DevolvidoParaMantenedora)).OrderByDescending(o => o.DataPedidoOrdemServico);

                var listaOSMantenedora = new List<OrdemServicoDTO>();

                foreach (var os in queryOSMantenedora)
                {
                    listaOSMantenedora.Add(PreencherOrdemDeServicoDTO(docBusiness, os));
                }

                return listaOSMantenedora;
            }
        }

        //  Preenche DTO
        private static OrdemServicoDTO PreencherOrdemDeServicoDTO(DocumentoBusiness docBusiness, OrdemServico os)
        {
            // A null order becomes an empty DTO, which is what RecuperarItensOSPorUsuario returns
            // when nothing matches.
            if (os == null)
            {
                return new OrdemServicoDTO();
            }

            // IdCliente.Value and Cliente.NomeCliente need the order to have a client. The status
            // fields hold Display names from GetNameForStatusOS, and ProximoStatusOrdemServico
            // names what GetProximoStatus returns, which is Nulo for a final status.
            OrdemServicoDTO ordemServicoDTO = new OrdemServicoDTO()
            {
                IdOrdemServico = os.IdOrdemServico,
                IdCliente = os.IdCliente.Value,
                Cliente = os.Cliente.NomeCliente,
                NomeOrdemServico = os.NomeOrdemServico,
                ObservacaoOrdemServico = os.ObservacaoOrdemServico,
                TipoOrdemServico = os.TipoOrdemServico.ToString(),
                StatusOrdemServico = GetNameForStatusOS(os.StatusOrdemServico),
                ProximoStatusOrdemServico = GetNameForStatusOS(OrdemServicoBusiness.GetProximoStatus(os.StatusOrdemServico)),
                ListaItens = new List<ItemOrdemServicoDTO>()
            };

            foreach (var item in os.ItemOrdemServico)
            {
                // Only id, document and delivery note are copied per item; the return fields that
                // ObterUmDTO fills stay at their defaults here.
                DocumentoDTO docDTO = docBusiness.ObterDocumentoComDescritores(item.IdDocumento);

                var itemOrdemServicoDTO = new ItemOrdemServicoDTO()
                {
                    IdItemOrdemServico = item.IdItemOrdemServico,
                    IdDocumento = item.IdDocumento,
                    Documento = docDTO,
                    ObservacaoEntrega = item.ObservacaoEntrega
                };

                ordemServicoDTO.ListaItens.Add(itemOrdemServicoDTO);
            }

            return ordemServicoDTO;
        }

        public void Excluir(OrdemServico entity)
        {
            // With items present, each item row is deleted through ItemOrdemServicoBusiness before
            // the order. The order is then reloaded with ObterUm so the delete acts on a freshly
            // read entity rather than the caller's instance.
            if (entity.ItemOrdemServico != null && entity.ItemOrdemServico.Count > 0)
            {
                ItemOrdemServicoBusiness itBusiness = new ItemOrdemServicoBusiness();
                // Items are read from storage by order id, not taken from entity.ItemOrdemServico,
                // so the stored rows are the ones removed.
                var itens = itBusiness.ObtemTodosItemDaOS(entity.IdOrdemServico);

                foreach (var item in itens)
                {
                    itBusiness.Excluir(item);
                }
                entity = ObterUm(entity.IdOrdemServico);

                repositorio.Delete(entity);
            }
            else
            {
                // With a null or empty item collection the order is deleted as given, with no item
                // lookup.
                repositorio.Delete(entity);
            }
        }

        /// <summary>
        /// ProcessarBaixaOS and FinalizarOsPedido store their order changes through this.
        /// </summary>
        public void Salvar(OrdemServico entity)
        {
            repositorio.Save(entity);
        }

        public List<Usuario> ObtemTodosUsuarios()
        {
            UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
            // Pass-through to UsuarioBusiness, materialized as a list.
            var listUsuario = usuarioBusiness.ObterTodos();
            return listUsuario.ToList();
        }

        public List<OrdemServico> ObtemTodasOrdemServicos()
        {
            // A second OrdemServicoBusiness, with its own repository and context, supplies the
            // same sorted list as ObterTodosEspecificosComIncludes().
            OrdemServicoBusiness ordemServicoBusiness = new OrdemServicoBusiness();
            var listOrdemServico = ordemServicoBusiness.ObterTodosEspecificosComIncludes();
            return listOrdemServico.ToList();
        }


        /// <summary>
        /// Retorna quantidade de OS em edição para o usuario logado
        /// </summary>
        /// <param name="idUsuarioLogado"></param>
        /// <returns></returns>
        public int? VerificaSeExisteOSAberta(string idUsuarioLogado)
        {
            var resultado = repositorio.Query(p => p.SolicitanteUserId == idUsuarioLogado
                                                && (p.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmEdicao
                                                || p.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmEdicaoDevolucao)).OrderBy(p => p.NomeOrdemServico);

            // Returns null, not 0, when the user has no order in EmEdicao or EmEdicaoDevolucao,
            // and CriaNovaOS reads null as the signal to create one. Both edit states are counted,
            // so one of each gives 2.
            return resultado.Any() ? resultado.Count() : (int?)null;
        }

        public void CriaNovaOS(Documento documento, string idUsuarioLogado)
        {
            // Defaults to a request order (Pedido).
            CriaNovaOS(documento, idUsuarioLogado, OrdemServico.TiposOrdemServicos.Pedido);
        }

        /// <summary>
        /// Criar uma nova OS
        /// </summary>
        public void CriaNovaOS(Documento documento, string idUsuarioLogado, OrdemServico.TiposOrdemServicos tipo)
        {
            // Any count, even from an order of the other type, sends the document to the existing
            // order in the else branch.
            int? quantidadeOS = VerificaSeExisteOSAberta(idUsuarioLogado);

            if (!quantidadeOS.HasValue)
            {
                UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
                var usuario = usuarioBusiness.GetSingle(idUsuarioLogado);

                var ordemServico = new OrdemServico();
                ordemServico.IdCliente = documento.IdCliente;
                ordemServico.DataPedidoOrdemServico = DateTime.Now;
                ordemServico.SolicitanteUserId = idUsuarioLogado;
                // Pedido orders start in EmEdicao and every other type starts in
                // EmEdicaoDevolucao, the first stage of the return sequence.
                if (tipo == OrdemServico.TiposOrdemServicos.Pedido)
                {
                    ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.EmEdicao;
                }
                else
                {
                    ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.EmEdicaoDevolucao;
                }


                ordemServico.TipoOrdemServico = tipo;
                // The order is saved with a provisional name, then renamed using IdOrdemServico as
                // it stands after that Save and saved again. An id of 42 gives "OS de  Pedido
                // Número 42", with the doubled spaces coming from the literals.
                ordemServico.NomeOrdemServico = "OS Número " + ordemServico.IdOrdemServico;
                repositorio.Save(ordemServico);
                ordemServico.NomeOrdemServico = "OS de " + (tipo == OrdemServico.TiposOrdemServicos.Devolucao ? " Devolução " : " Pedido ") + " Número " + ordemServico.IdOrdemServico;
                if (!ordemServico.IdCliente.HasValue || ordemServico.IdCliente == 0)
                {
                    ordemServico.IdCliente = documento.IdCliente;
                }
                if (!ordemServico.IdSetor.HasValue || ordemServico.IdCliente == 0)
                {
                    ordemServico.IdSetor = documento.IdSetor;
                }
                repositorio.Save(ordemServico);
                var item = new ItemOrdemServico();
                item.IdDocumento = documento.IdDocumento;
                item.IdOrdemServico = ordemServico.IdOrdemServico;
                // The item records the document's current box and batch numbers as its origin,
                // which ProcessarBaixaOS copies back when modoDestino is 1. documento.Lote and
                // Lote.Caixa must be loaded.
                item.NumeroCaixaOrigem = documento.Lote.Caixa.NumeroCaixa;
                item.NumeroLoteOrigem = documento.Lote.NumeroLote;
                //  Na criação de itens da devolução, obtém a OS de pedido para colocar as informações de caixa/lote
                if (tipo == OrdemServico.TiposOrdemServicos.Devolucao && !documento.Disponivel)
                {
                    var ordemServicoBusiness = new OrdemServicoBusiness();
                    // This lookup runs before the new item is saved, so the order just created has
                    // no items and cannot match. The result is another order holding the document
                    // that is not yet ProcessadaDevolucao.
                    var osEmprestada = ordemServicoBusiness.ObtemOSRelacionadaADocumento(documento.IdDocumento);

                    if (null != osEmprestada)
                    {
                        // The loan note names the requester only when it was loaded and has a
                        // name; otherwise it gives just the order id and name.
                        if (null != osEmprestada.SolicitanteUser &&
                            !string.IsNullOrEmpty(osEmprestada.SolicitanteUser.Nome))
                        {
                            item.DetalheOsEmprestimo = "Emprestado na OS " + osEmprestada.IdOrdemServico.ToString() + " .Requisitado por " + osEmprestada.SolicitanteUser.Nome + ". " + osEmprestada.NomeOrdemServico;
                        }
                        else
                        {
                            item.DetalheOsEmprestimo = "Emprestado na OS " + osEmprestada.IdOrdemServico.ToString() + " . " + osEmprestada.NomeOrdemServico;
                        }
                    }
                }
                ItemOrdemServicoBusiness itemOrdemServicoBusiness = new ItemOrdemServicoBusiness();
                itemOrdemServicoBusiness.Salvar(item);
            }
            else
            {
                // The document joins the user's order in either edit state with the latest
                // DataPedidoOrdemServico. No loan note is written on this path.
                var ordemServicoAberta = repositorio.Query(p => p.SolicitanteUserId == idUsuarioLogado
                                                            && (p.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmEdicao
                                                             || p.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmEdicaoDevolucao)).OrderByDescending(p => p.DataPedidoOrdemServico).FirstOrDefault();

                if (null != ordemServicoAberta)
                {
                    var item = new ItemOrdemServico();
                    item.IdDocumento = documento.IdDocumento;
                    item.IdOrdemServico = ordemServicoAberta.IdOrdemServico;
                    // Same origin box and batch as in the new-order path, with the same need for
                    // Lote and Caixa to be loaded.
                    item.NumeroCaixaOrigem = documento.Lote.Caixa.NumeroCaixa;
                    item.NumeroLoteOrigem = documento.Lote.NumeroLote;
                    ItemOrdemServicoBusiness itemOrdemServicoBusiness = new ItemOrdemServicoBusiness();
                    itemOrdemServicoBusiness.Salvar(item);
                }
            }

        }

        public List<Setor> ObtemTodosSetores(int idCliente)
        {
            SetorBusiness setorBusiness = new SetorBusiness();

            // Sectors of one client through SetorBusiness; the overload below returns every
            // sector.
            var lista = setorBusiness.ObtemTodosComInclude(idCliente);
            return lista.ToList();

        }

        public List<Setor> ObtemTodosSetores()
        {
            SetorBusiness setorBusiness = new SetorBusiness();

            var lista = setorBusiness.ObtemTodosComInclude();
            return lista.ToList();

        }

        public List<Cliente> ObtemTodosClientes()
        {
            ClienteBusiness clienteBusiness = new ClienteBusiness();
            var listaTipo = clienteBusiness.ObterTodos();
            return listaTipo.ToList();
        }

        /// <summary>
        /// Abre OS para enviar a devolver o Documento que esta emprestado.
        /// </summary>
        /// <param name="idOrdemServico"></param>
        public void EntregarOS(int idOrdemServico)
        {
            // Sets the type as well as the status, so a Pedido order becomes Devolucao and
            // continues on the return sequence. DataEntregaOrdemServico gets the current time, and
            // an unknown id does nothing.
            var ordemServico = repositorio.Query(p => p.IdOrdemServico == idOrdemServico).SingleOrDefault();
            if (ordemServico != null)
            {
                ordemServico.TipoOrdemServico = OrdemServico.TiposOrdemServicos.Devolucao;
                ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.AguardandoDevolucaoNaMantenedora;
                ordemServico.DataEntregaOrdemServico = DateTime.Now;
                repositorio.Save(ordemServico);
            }

        }

        /// <summary>
        /// Sobrecarga para rotina que altera o status da OS
        /// </summary>
        /// <param name="idOrdemServico"></param>
        /// <param name="status"></param>
        public void AtualizarStatusOS(int idOrdemServico, OrdemServico.StatusOrdemServicos status)
        {
            // Sets the given status directly, with no check against GetProximoStatus. Items and
            // documents are included because the DevolvidoParaMantenedora case reads
            // item.Documento.
            var ordemServico = repositorio.Query(p => p.IdOrdemServico == idOrdemServico,
                                                "ItemOrdemServico",
                                                "ItemOrdemServico.Documento").SingleOrDefault();
            DocumentoBusiness docBusiness = new DocumentoBusiness();
            if (ordemServico != null)
            {
                ordemServico.StatusOrdemServico = status;

                //  Libera o documento se a OS estiver no status de DevolvidoParaMantenedora
                if (status == OrdemServico.StatusOrdemServicos.DevolvidoParaMantenedora)
                {
                    // Each document is reloaded, set available and saved through DocumentoBusiness
                    // before the order itself is saved.
                    foreach (ItemOrdemServico item in ordemServico.ItemOrdemServico)
                    {
                        Documento doc = docBusiness.ObterUm(item.Documento.IdDocumento);
                        doc.Disponivel = true;
                        docBusiness.Salvar(doc);
                    }
                }

                repositorio.Save(ordemServico);
            }

        }

        /// <summary>
        /// Sobrecarga para rotina de avanço de status de OS
        /// </summary>
        /// <param name="idOrdemServico"></param>
        /// <param name="data"></param>
        /// <param name="hora"></param>
        public void AtualizarStatusOS(int idOrdemServico, DateTime data, string hora)
        {
            var ordemServico = repositorio.Query(p => p.IdOrdemServico == idOrdemServico,
                                                 "ItemOrdemServico",
                                                 "ItemOrdemServico.Documento").SingleOrDefault();
            DocumentoBusiness docBusiness = new DocumentoBusiness();
            if (ordemServico != null)
            {
                // Moves the order one step along the sequence GetProximoStatus describes, so the
                // two switches have to change together. Statuses with no case here, such as
                // Entregue or ProcessadaDevolucao, stay as they are, and the order is still saved.
                switch (ordemServico.StatusOrdemServico)
                {
                    case OrdemServico.StatusOrdemServicos.EmEdicao:
                        ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente;
                        break;

                    case OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente:
                        ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.EmAnalise;
                        break;
                    case OrdemServico.StatusOrdemServicos.EmAnalise:
                        ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.Separando;
                        break;
                    case OrdemServico.StatusOrdemServicos.Separando:
                        ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.Entregue;
                        // Reaching Entregue records a Desarquivamentos billing entry for the item
                        // count and stores the given delivery date and hour; data and hora are
                        // used only in this step.
                        this.GerarLancamentosItensComposicaoContrato(ordemServico, Servico.FormaDeCalculoServico.Desarquivamentos);

                        ordemServico.DataEntregaOrdemServico = data;
                        ordemServico.HoraEntregaOrdemServico = hora;
                        break;
                    case OrdemServico.StatusOrdemServicos.EmEdicaoDevolucao:
                        ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.EntregueParaMantenedora;
                        break;

                    case OrdemServico.StatusOrdemServicos.EntregueParaMantenedora:
                        ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.AguardandoDevolucaoNaMantenedora;
                        break;

                    case OrdemServico.StatusOrdemServicos.AguardandoDevolucaoNaMantenedora:
                        ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.DevolvidoParaMantenedora;
                        break;
                    case OrdemServico.StatusOrdemServicos.DevolvidoParaMantenedora:
                        ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.ProcessadaDevolucao;
                        // Reaching ProcessadaDevolucao records a Rearquivamentos billing entry, as
                        // ProcessarBaixaOS does when it finishes an order.
                        this.GerarLancamentosItensComposicaoContrato(ordemServico, Servico.FormaDeCalculoServico.Rearquivamentos);
                        break;
                }

                // Deixa o documento disponível na devolução
                if (ordemServico.StatusOrdemServico == OrdemServico.StatusOrdemServicos.ProcessadaDevolucao)
                {
                    // The test reads the status after the switch, so an order that was already
                    // ProcessadaDevolucao on entry also has its documents set available again.
                    foreach (ItemOrdemServico item in ordemServico.ItemOrdemServico)
                    {
                        Documento doc = docBusiness.ObterUm(item.Documento.IdDocumento);
                        doc.Disponivel = true;

                        docBusiness.Salvar(doc);
                    }
                }

                repositorio.Save(ordemServico);
            }

        }

        /// <summary>
        /// Sends one billing line to FaturaBusiness with the calculation form, requester, client,
        /// order name and number of loaded items. Every caller here loads ItemOrdemServico first.
        /// </summary>
        private void GerarLancamentosItensComposicaoContrato(OrdemServico os, Servico.FormaDeCalculoServico formaDeCalculo)
        {
            FaturaBusiness faturaBusiness = new FaturaBusiness();

            faturaBusiness.SalvarItemComposicaoFatura(formaDeCalculo, os.SolicitanteUserId, os.IdCliente, os.NomeOrdemServico, os.ItemOrdemServico.Count);
        }

        public int ObterQuantidadeOSNoPeriodo(int idCliente, DateTime DataInicial, DateTime DataFinal)
        {
            // Both bounds are inclusive and compare full date-times. With DataFinal at midnight of
            // the last day, an order requested at 14:00 that day is not counted, because
            // DataPedidoOrdemServico comes from DateTime.Now with its time.
            var query = repositorio.Query(o => o.IdCliente == idCliente && 
                                              (o.DataPedidoOrdemServico >= DataInicial && o.DataPedidoOrdemServico <= DataFinal));

            return query.Count();
        }

        public List<OrdemServico> ObtemTodosComFiltros(int? IdStatus, int? IdTipo, string numero, bool chkTodos)
        {
            List<OrdemServico> lista = new List<OrdemServico>();

            int idOrdemServico;
            bool isNumero = Int32.TryParse(numero, out idOrdemServico);

            // chkTodos returns every order and ignores the filters.
            if (chkTodos == true)
            {
                var todasOrdemServico = repositorio.GetAll("SolicitanteUser",
                                        "AtendenteUser",
                                        "Cliente");
                lista = todasOrdemServico.OrderBy(p => p.NomeOrdemServico).ToList();
            }
            else
            {
                // Otherwise all orders are loaded and filtered in memory. IdStatus and IdTipo
                // compare with the enum's integer value, and 0 or null means no filter. Example:
                // IdStatus 0, IdTipo null and an empty numero return an empty list; numero "42"
                // alone keeps only order 42.
                if (IdStatus != null && IdStatus != 0 || IdTipo != null && IdTipo != 0 || isNumero == true)
                {
                    var todasOrdemServico = repositorio.GetAll("SolicitanteUser",
                                                        "AtendenteUser",
                                                        "Cliente");
                    lista = todasOrdemServico.OrderBy(p => p.NomeOrdemServico).ToList();

                    if (IdStatus != null && IdStatus != 0)
                    {
                        lista = lista.Where(p => (int)p.StatusOrdemServico == IdStatus).ToList();
                    }

                    if (IdTipo != null && IdTipo != 0)
                    {
                        lista = lista.Where(p => (int)p.TipoOrdemServico == IdTipo).ToList();
                    }

                    if (!string.IsNullOrEmpty(numero))
                    {
                        lista = lista.Where(p => p.IdOrdemServico == idOrdemServico).ToList();
                    }
                }
            }
            return lista;
        }

        public OrdemServico ObtemOSRelacionadaADocumento(int idDocumento)
        {
            // The first order containing the document that is not yet ProcessadaDevolucao, with no
            // set ordering, or null. SolicitanteUser is loaded for the loan note that CriaNovaOS
            // writes.
            var os = repositorio.Query(p => p.StatusOrdemServico != OrdemServico.StatusOrdemServicos.ProcessadaDevolucao
                                         && p.ItemOrdemServico.Any(i => i.IdDocumento == idDocumento),
                                          "ItemOrdemServico",
                                          "ItemOrdemServico.Documento",
                                          "SolicitanteUser").FirstOrDefault();
            return os;
        }

        /// <summary>
        /// Realiza a devolução dos documentos
        /// </summary>
        /// <param name="ordemServicoDTO"></param>
        public void ProcessarBaixaOS(OrdemServicoDTO ordemServicoDTO, int modoDestino, int? numeroCaixa, int? idLote)
        {
            // The status is compared with the enum member name, which ObterUmDTO stores; a DTO
            // from PreencherOrdemDeServicoDTO holds the Display name instead. Any other value
            // first moves the stored order to DevolvidoParaMantenedora.
            if (ordemServicoDTO.StatusOrdemServico != "EntregueParaMantenedora")
            {
                var os = this.ObterUm(ordemServicoDTO.IdOrdemServico);
                os.StatusOrdemServico = OBLEVO.Entities.Models.OrdemServico.StatusOrdemServicos.DevolvidoParaMantenedora;
                this.Salvar(os);
            }           

            // Counts items selected now plus items processed earlier, and the order is finished
            // when the total equals the item count. Example: 3 items, 1 processed before and 2
            // selected now gives 3 and closes the order; one left unselected and unprocessed gives
            // 2 and it stays open.
            var contadorDocumentoDevolvido = 0;
            // percorre os itens marcados para entregar
            foreach (var item in ordemServicoDTO.ListaItens)
            {
                if (item.Selected)
                {
                    contadorDocumentoDevolvido++;
                    var itemOSBusiness = new ItemOrdemServicoBusiness();
                    // Each selected item is loaded with its includes, marked processed, and its
                    // document flagged available before the destination box and batch are
                    // recorded.
                    var itemOS = itemOSBusiness.ObterUmComIncludes(item.IdItemOrdemServico);
                    itemOS.ProcessadaDevolucao = true;
                    itemOS.Documento.Disponivel = true;

                    // modoDestino 1 puts the document back in its original box and batch; any
                    // other value uses numeroCaixa and idLote, which must then have values or
                    // .Value throws.
                    if (modoDestino == 1)
                    {
                        itemOS.NumeroCaixaDestino = itemOS.NumeroCaixaOrigem;
                        itemOS.NumeroLoteDestino = itemOS.NumeroLoteOrigem;
                    }
                    else
                    {
                        itemOS.NumeroCaixaDestino = numeroCaixa.Value;
                        // The item stores the batch's NumeroLote, not its key.
                        var lote = new LoteBusiness().ObterUm(idLote.Value);
                        itemOS.NumeroLoteDestino = lote.NumeroLote;
                    }

                    itemOSBusiness.Salvar(itemOS);

                    DocumentoBusiness docBusiness = new DocumentoBusiness();

                    // The document is reloaded on its own. With modoDestino 2 it is moved to the
                    // chosen batch through IdLote, and in every case it is saved as available.
                    var doc = docBusiness.ObterUm(itemOS.IdDocumento);
                    if (modoDestino == 2)
                    {
                        if (!idLote.HasValue)
                        {
                            throw new Exception("Lote não informado");
                        }
                        doc.IdLote = idLote.Value;
                    }
                    doc.Disponivel = true;
                    docBusiness.Salvar(doc);
                }
                else
                {
                    if (item.ProcessadaDevolucao)
                    {
                        contadorDocumentoDevolvido++;
                    }
                }
            }

            // Se todos os documentos da OS foram processados, Então finaliza a OS.
            if (ordemServicoDTO.ListaItens.Count == contadorDocumentoDevolvido)
            {
                // Finishing reloads the order, sets ProcessadaDevolucao, records a Rearquivamentos
                // billing entry sized by its item count, and saves it.
                var os = this.ObterUm(ordemServicoDTO.IdOrdemServico);
                os.StatusOrdemServico = OBLEVO.Entities.Models.OrdemServico.StatusOrdemServicos.ProcessadaDevolucao;
                this.GerarLancamentosItensComposicaoContrato(os, Servico.FormaDeCalculoServico.Rearquivamentos);
                this.Salvar(os);
            }
        }

        //  OS e Itens do usuario logado
        public List<OrdemServico> OSVoceAdministra(string idUsuario)
        {
            // At most ten orders where the user is the attendant, highest ids first.
            var lista = repositorio.Query(p => p.AtendenteUserId == idUsuario).OrderByDescending(p => p.IdOrdemServico).Take(10).ToList();

            return lista;
        }

        /// <summary>
        /// Reads the Name of the DisplayAttribute on the enum member for status. Every value passed
        /// in must have one, including Nulo when GetProximoStatus reaches the end of a sequence;
        /// otherwise indexing the empty attribute array throws.
        /// </summary>
        private static string GetNameForStatusOS(OrdemServico.StatusOrdemServicos status)
        {
            Type tipoStatus = typeof(OrdemServico.StatusOrdemServicos);
            MemberInfo[] membros = tipoStatus.GetMember(status.ToString());
            object[] nameAttributes = membros[0].GetCustomAttributes(typeof(DisplayAttribute), false);
            string nameAttribute = ((DisplayAttribute)nameAttributes[0]).Name;

            return nameAttribute;
        }

        /// <summary>
        /// Maps a status to the next one without changing anything. Requests go EmEdicao,
        /// AguardandoConfirmacaoCliente, EmAnalise, Separando, Entregue; returns go
        /// EmEdicaoDevolucao, EntregueParaMantenedora, AguardandoDevolucaoNaMantenedora,
        /// DevolvidoParaMantenedora, ProcessadaDevolucao.
        /// </summary>
        public static OrdemServico.StatusOrdemServicos GetProximoStatus(OrdemServico.StatusOrdemServicos statusOrigem)
        {
            // Starts at Nulo, so a status with no next stage returns Nulo.
            OrdemServico.StatusOrdemServicos proximoStatus = OrdemServico.StatusOrdemServicos.Nulo;

            switch (statusOrigem)
            {
                case OrdemServico.StatusOrdemServicos.EmEdicao:
                    proximoStatus = OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente;
                    break;

                case OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente:
                    proximoStatus = OrdemServico.StatusOrdemServicos.EmAnalise;
                    break;
                case OrdemServico.StatusOrdemServicos.EmAnalise:
                    proximoStatus = OrdemServico.StatusOrdemServicos.Separando;
                    break;
                case OrdemServico.StatusOrdemServicos.Separando:
                    proximoStatus = OrdemServico.StatusOrdemServicos.Entregue;
                    break;
                case OrdemServico.StatusOrdemServicos.EmEdicaoDevolucao:
                    proximoStatus = OrdemServico.StatusOrdemServicos.EntregueParaMantenedora;
                    break;

                case OrdemServico.StatusOrdemServicos.EntregueParaMantenedora:
                    proximoStatus = OrdemServico.StatusOrdemServicos.AguardandoDevolucaoNaMantenedora;
                    break;
                case OrdemServico.StatusOrdemServicos.AguardandoDevolucaoNaMantenedora:
                    proximoStatus = OrdemServico.StatusOrdemServicos.DevolvidoParaMantenedora;
                    break;
                case OrdemServico.StatusOrdemServicos.DevolvidoParaMantenedora:
                    proximoStatus = OrdemServico.StatusOrdemServicos.ProcessadaDevolucao;
                    break;
            }

            return proximoStatus;
        }

        //  Grava as observações dos itens e avança o status da OS
        public void FinalizarOsPedido(OrdemServicoDTO os)
        {
            // Works on the stored order's items, so the DTO must list each of them. A missing
            // entry makes FirstOrDefault return null, and reading ObservacaoEntrega then throws.
            OrdemServico ordemServico = this.ObterUm(os.IdOrdemServico);

            var itemOSBusiness = new ItemOrdemServicoBusiness();
            var docBusiness = new DocumentoBusiness();

            foreach (var item in ordemServico.ItemOrdemServico)
            {
                item.ObservacaoEntrega = os.ListaItens.Where(l => l.IdItemOrdemServico == item.IdItemOrdemServico).FirstOrDefault().ObservacaoEntrega;
                itemOSBusiness.Salvar(item);

                // Each document is marked unavailable while the order is out; the return steps in
                // AtualizarStatusOS and ProcessarBaixaOS set it available again.
                item.Documento.Disponivel = false;
                docBusiness.Salvar(item.Documento);
            }

            ordemServico.ObservacaoOrdemServico = os.ObservacaoOrdemServico;

            // A Pedido goes to AguardandoConfirmacaoCliente, one step after EmEdicao. Any other
            // type goes to EntregueParaMantenedora, one step after EmEdicaoDevolucao.
            if (ordemServico.TipoOrdemServico == OrdemServico.TiposOrdemServicos.Pedido)
            {
                ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente;
            }
            else
            {
                ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.EntregueParaMantenedora;
            }
            this.Salvar(ordemServico);
        }
        #endregion
    }
}
