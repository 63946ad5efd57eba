/*
 * Manages archive documents for clients: creating and editing them with their descriptor field
 * values, searching and listing them as DTOs, deleting them, allocating boxes and lots for them,
 * and running the purge (expurgo) workflow. Two data paths coexist: a generic repository built in
 * the constructor and a DataContext kept for the object's lifetime. Entities loaded through one
 * are not tracked by the other, so an edit must be saved through the path that loaded it. Search
 * methods query the context, narrow the results to the user's sectors through DosSetoresDoUsuario,
 * and hand the entities to PreencherDocumentoDTO, which adds loan, attachment, purge and
 * descriptor details for each document. The purge runs in order: EnviarDocumentosParaExpurgo files
 * requests, AprovarExpurgo approves them, and ExpurgarDocumentos sets Expurgado, which many of the
 * listing queries exclude.
 */
using OBLEVO.Data.Business.Models;
using OBLEVO.Data.DataContext;
using OBLEVO.Entities.Models;
using OBLEVO.Data.Repository;
using OBLEVO.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Hosting;

namespace OBLEVO.Data.Business
{
    public partial class DocumentoBusiness
    {
        /// <summary>
        /// Generic repository path, used by the simple reads, Salvar and Excluir; its change
        /// tracking is separate from db's.
        /// </summary>
        private IRepository<Documento> repositorio;
        /// <summary>
        /// One context per DocumentoBusiness instance, shared by every context-based query and by
        /// InserirDocumento, ExcluirDocumento and the purge methods. Changes staged on it stay
        /// pending until one of these methods calls SaveChanges.
        /// </summary>
        private DataContext.DataContext db;

        /// <summary>
        /// Builds both data paths up front, so every method can use either one without further
        /// setup.
        /// </summary>
        public DocumentoBusiness()
        {
            repositorio = RepositoryFactory<Documento>.Criar();
            db = new DataContext.DataContext();
        }

        /// <summary>
        /// Passes straight through to the repository, with no filter on Expurgado or on sector.
        /// </summary>
        public IEnumerable<Documento> ObterTodos()
        {
            return repositorio.GetAll();
        }


        /// <summary>
        /// Returns the entity tracked by db, or null when the id is absent. InserirDocumento relies
        /// on this tracking so that its edits are written by db.SaveChanges.
        /// </summary>
        public OBLEVO.Entities.Models.Documento ObterUmDBContext(int id)
        {
            return db.Documento.Where(d => d.IdDocumento == id).FirstOrDefault();
        }
        /// <summary>
        /// Projects into a fresh Documento that carries only the scalar fields listed below, with
        /// no navigation properties. It returns null when the id is absent.
        /// </summary>
        public OBLEVO.Entities.Models.Documento ObterUm(int id)
        {
            return repositorio.Query(p => p.IdDocumento == id)
                     .Select(p => new OBLEVO.Entities.Models.Documento
                     {
                         IdDocumento = p.IdDocumento,
                         DescricaoDocumento = p.DescricaoDocumento,
                         IdCliente = p.IdCliente,
                         IdSetor = p.IdSetor,
                         DataCriacaoDocumento = p.DataCriacaoDocumento,
                         DataDoDocumento = p.DataDoDocumento,
                         IdClienteTipoDocumento = p.IdClienteTipoDocumento,
                         CodeDeBarrasDocumento = p.CodeDeBarrasDocumento,
                         IdLote = p.IdLote,
                         Disponivel = p.Disponivel,
                         SequencialNoLote = p.SequencialNoLote,
                     }).FirstOrDefault();
        }

        /// <summary>
        /// Two cases: when the passed entity has field rows loaded, the fields are deleted one by
        /// one first and then the document is removed. Otherwise the entity is deleted as given, so
        /// any field rows that were not loaded are not touched here.
        /// </summary>
        public void Excluir(Documento entity)
        {
            if (entity.CampoDocumento != null && entity.CampoDocumento.Count > 0)
            {
                CampoDocumentoBusiness cdb = new CampoDocumentoBusiness();
                // Reloads the fields from storage instead of iterating entity.CampoDocumento, so
                // the loop does not walk the collection it is deleting from.
                var list = cdb.ObtemTodosCamposDoDocumento(entity.IdDocumento);
                foreach (var item in list)
                {
                    cdb.Excluir(item);
                }
                // Swaps in the projected copy from ObterUm, which has no CampoDocumento
                // collection, before handing the document to the repository's Delete.
                entity = ObterUm(entity.IdDocumento);
                repositorio.Delete(entity);
            }
            else
                repositorio.Delete(entity);
        }

        /// <summary>
        /// The two arrays are parallel, and valoresCampos must be at least as long as nomesCampos.
        /// A name with no matching field is skipped. Example: names ["A","B"] and values ["1","2"],
        /// where only a field for A exists, saves A = "1" and ignores B.
        /// </summary>
        public void SalvarCampos(int idDocumento, string[] nomesCampos, string[] valoresCampos)
        {

            var cdb = new CampoDocumentoBusiness();
            // Loads the fields once, together with their descriptors, so the matching by
            // NomeDescritor below needs no further query per name.
            var camposDocumento = cdb.ObtemTodosComIncludeDoDescritor(idDocumento);
            for (int i = 0; i < nomesCampos.Length; i++)
            {
                // When several fields share a descriptor name, only the first one found is
                // updated.
                var campoDocumento = camposDocumento.Where(p => p.Descritor.NomeDescritor == nomesCampos[i]).FirstOrDefault();
                if (campoDocumento != null)
                {
                    // The value is stored exactly as given, with no upper-casing, unlike the
                    // values written by AtualizaDescritorDocumento.
                    campoDocumento.ValorCampo = valoresCampos[i];
                    cdb.Salvar(campoDocumento);
                }
            }
        }

        public void Salvar(Documento entity)
        {
            repositorio.Save(entity);
        }

        /// <summary>
        /// Eager-loads everything the detail view reads, including Lote.Caixa.Lote, which brings in
        /// every lot of the document's box. It returns null for an unknown id.
        /// </summary>
        public Documento ObterUmComIncludes(int id)
        {
            return db.Documento
                .Include("Cliente")
                .Include("ClienteTipoDocumento")
                .Include("ClienteTipoDocumento.TipoDocumento")
                .Include("Lote")
                .Include("Lote.Caixa")
                .Include("Lote.Caixa.Lote")
                .Include("CampoDocumento")
                .Include("Setor")
                .Where(c => c.IdDocumento == id)
                .FirstOrDefault();
        }

        /// <summary>
        /// Loads every document with client, type, lot and box attached, and applies no filter at
        /// all.
        /// </summary>
        public List<Documento> ObtemTodosComInclude()
        {
            var documentos = repositorio.GetAll("Cliente", "ClienteTipoDocumento", "ClienteTipoDocumento.TipoDocumento", "Lote", "Lote.Caixa");
            return documentos.ToList();
        }

        /// <summary>
        /// Every filter is optional and an empty or null string skips it. A non-numeric id throws
        /// FormatException from Convert.ToInt32. The filters are combined with AND before a single
        /// database round trip.
        /// </summary>
        public List<Documento> ObtemTodosComInclude(string idCliente, string idSetor, string idDescritor, string descricao)
        {
            IQueryable<Documento> queryBase = this.db.Documento
                               .Include("Cliente")
                               .Include("ClienteTipoDocumento")
                               .Include("ClienteTipoDocumento.TipoDocumento")
                               .Include("Lote")
                               .Include("Setor")
                               .Include("Lote.Caixa");

            if (!string.IsNullOrEmpty(idSetor))
            {
                // The id is converted outside the lambda so that the query captures a plain int
                // value.
                var idSetorInt = Convert.ToInt32(idSetor);
                queryBase = queryBase.Where(p => p.IdSetor == idSetorInt);
            }

            if (!string.IsNullOrEmpty(idCliente))
            {
                var idClienteInt = Convert.ToInt32(idCliente);
                queryBase = queryBase.Where(p => p.IdCliente == idClienteInt);
            }

            if (!string.IsNullOrEmpty(idDescritor))
            {
                var descritorBusiness = new DescritorBusiness();
                // The descriptor filter is a text match: it keeps documents whose stored
                // description contains the descriptor's name. It does not check that the document
                // has a field for that descriptor.
                var descritor = descritorBusiness.ObterUm(Convert.ToInt32(idDescritor));
                queryBase = queryBase.Where(p => p.DescricaoDocumento.Contains(descritor.NomeDescritor));
            }

            if (!string.IsNullOrEmpty(descricao))
            {
                queryBase = queryBase.Where(p => p.DescricaoDocumento.Contains(descricao));
            }

            return queryBase.ToList();
        }

        /// <summary>
        /// Compares against a nullable id, and applies no Expurgado or sector filter.
        /// </summary>
        public List<Documento> ObtemTodosDoClienteComInclude(int? idCliente)
        {
            var documentos = repositorio.Query(p => p.IdCliente == idCliente,
                "Cliente", "ClienteTipoDocumento", "Lote", "Lote.Caixa", "CampoDocumento", "Setor");
            return documentos.ToList();
        }

        /// <summary>
        /// Empty or non-numeric ids fall back to 0, which means "not filtered". Three cases follow.
        /// Both 0 returns every non-purged document. Sector 0 filters by client only. A non-zero
        /// sector filters by client and sector together, so sector 4 with client 0 matches only
        /// documents whose IdCliente is 0. Results are ordered by sector name, sector id and box
        /// number.
        /// </summary>
        public List<DocumentoDTO> ObtemTodosDoClienteSetorComInclude(string idCliente, string idSetor)
        {
            int setor = 0;
            int cliente = 0;

            try
            {
                // Convert.ToInt32 returns 0 for null but throws on "" or on text, and the catch
                // maps those cases to 0 as well.
                setor = Convert.ToInt32(idSetor);
            }
            catch
            {
                setor = 0;
            }

            try
            {
                cliente = Convert.ToInt32(idCliente);
            }
            catch
            {
                cliente = 0;
            }


            if (cliente == 0 && setor == 0)
            {

                // Eager-loads CampoDocumento.Descritor together with Lote.Caixa,
                // ClienteTipoDocumento.TipoDocumento and Setor, which PreencherDocumentoDTO reads
                // for each item.
                var documentosOrdenados = db.Documento
                    .Include("Cliente")
                    .Include("ClienteTipoDocumento")
                    .Include("ClienteTipoDocumento.TipoDocumento")
                    .Include("Lote")
                    .Include("Lote.Caixa")
                    .Include("CampoDocumento")
                    .Include("CampoDocumento.Descritor")
                    .Include("Setor").Where(d => d.Expurgado == false).OrderBy(d => d.Setor.NomeSetor).ThenBy(d => d.IdSetor).ThenBy(d => d.Lote.Caixa.NumeroCaixa);
                return this.PreencherDocumentoDTO(documentosOrdenados.ToList());
            }

            if (setor == 0)
            {

                var documentosOrdenados = db.Documento
                    .Include("Cliente")
                    .Include("ClienteTipoDocumento")
                    .Include("ClienteTipoDocumento.TipoDocumento")
                    .Include("Lote")
                    .Include("Lote.Caixa")
                    .Include("CampoDocumento")
                    .Include("CampoDocumento.Descritor")
                    .Include("Setor").Where(d => d.IdCliente == cliente && d.Expurgado == false).OrderBy(d => d.Setor.NomeSetor).ThenBy(d => d.IdSetor).ThenBy(d => d.Lote.Caixa.NumeroCaixa);
                return this.PreencherDocumentoDTO(documentosOrdenados.ToList());
            }
            else
            {
                var documentosOrdenados = db.Documento
                 .Include("Cliente")
                 .Include("ClienteTipoDocumento")
                 .Include("ClienteTipoDocumento.TipoDocumento")
                 .Include("Lote")
                 .Include("Lote.Caixa")
                 .Include("CampoDocumento")
                 .Include("CampoDocumento.Descritor")
                 .Include("Setor").Where(d => d.IdCliente == cliente && d.IdSetor == setor && d.Expurgado == false).OrderBy(d => d.Setor.NomeSetor).ThenBy(d => d.IdSetor).ThenBy(d => d.Lote.Caixa.NumeroCaixa);
                return this.PreencherDocumentoDTO(documentosOrdenados.ToList());

            }
        }

        /// <summary>
        /// Lists documents whose retention period has run out by the year given in Ano. A missing
        /// or non-numeric Ano returns an empty list. The client and sector ids are always compared,
        /// and an empty or invalid id falls back to 0.
        /// </summary>
        public List<DocumentoDTO> ObtemTodosDoClienteSetorComIncludeParaExpurgo(string idCliente, string idSetor, string Ano)
        {
            if (string.IsNullOrEmpty(Ano))
            {
                return new List<DocumentoDTO>();
            }

            int intAno = 0;
            try
            {
                intAno = Convert.ToInt32(Ano);
            }
            catch (Exception)
            {
                return new List<DocumentoDTO>();
            }

            int setor = 0;
            try
            {
                setor = Convert.ToInt32(idSetor);
            }
            catch
            {
                setor = 0;
            }

            int cliente = 0;
            try
            {
                cliente = Convert.ToInt32(idCliente);
            }
            catch
            {
                cliente = 0;
            }


            // A document qualifies when PrazoCorrente + PrazoIntermediario + the document's year
            // <= Ano. Example: periods of 2 and 5 on a document from year Y qualify once Ano is
            // Y+7 or later. Already purged documents are excluded, and lot number is added as a
            // final sort key.
            var documentosOrdenados = db.Documento
                    .Include("Cliente")
                    .Include("ClienteTipoDocumento")
                    .Include("ClienteTipoDocumento.TipoDocumento")
                    .Include("Lote")
                    .Include("Lote.Caixa")
                    .Include("CampoDocumento")
                    .Include("CampoDocumento.Descritor")
                    .Include("Setor")
                    .Where(d => d.IdCliente == cliente && d.IdSetor == setor && d.Expurgado == false && (d.ClienteTipoDocumento.PrazoCorrente + d.ClienteTipoDocumento.PrazoIntermediario + d.DataDoDocumento.Year) <= intAno)
                    .OrderBy(d => d.Setor.NomeSetor)
                    .ThenBy(d => d.IdSetor)
                    .ThenBy(d => d.Lote.Caixa.NumeroCaixa)
                    .ThenBy(x => x.Lote.NumeroLote);
            return this.PreencherDocumentoDTO(documentosOrdenados.ToList());

        }

        /// <summary>
        /// Combines the repository query with optional string filters, then keeps only documents in
        /// the user's sectors. Unlike DosSetoresDoUsuario, a user with no sectors gets an empty
        /// list here. Each returned Documento is a display-only copy holding names, numbers,
        /// description, availability and id.
        /// </summary>
        public List<Documento> ObtemTodosDoClienteComInclude(int? idCliente, string idSetor, string idClienteSelecionado, string idDescritor, string descricao, string IdUsuario)
        {
            // The base query is limited to the given client and to documents not yet purged, and
            // the same client condition is ANDed with idClienteSelecionado below.
            var query = repositorio.Query(p => p.IdCliente == idCliente && !p.Expurgado,
                "Cliente", "ClienteTipoDocumento", "ClienteTipoDocumento.TipoDocumento", "Lote", "Lote.Caixa", "CampoDocumento", "Setor");

            if (!string.IsNullOrEmpty(idSetor))
            {
                query = query.Where(p => p.IdSetor == Convert.ToInt32(idSetor));
            }

            if (!string.IsNullOrEmpty(idClienteSelecionado))
            {
                query = query.Where(p => p.IdCliente == Convert.ToInt32(idClienteSelecionado));

            }

            if (!string.IsNullOrEmpty(idDescritor))
            {
                var descritorBusiness = new DescritorBusiness();
                var descritor = descritorBusiness.ObterUm(Convert.ToInt32(idDescritor));
                // Same text-based match as in the other overload: the descriptor's name must
                // appear in the description.
                query = query.Where(p => p.DescricaoDocumento.Contains(descritor.NomeDescritor));

            }

            if (!string.IsNullOrEmpty(descricao))
            {
                query = query.Where(p => p.DescricaoDocumento.Contains(descricao));

            }

            UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
            Usuario usuario = usuarioBusiness.ObterUmComIncludes(IdUsuario);
            // The user must exist, because the sector ids are read from their UsuarioSetor rows.
            List<int> listaSetores = usuario.UsuarioSetor.Select(setores => setores.IdSetor).ToList();
            // The query runs here. The sector filter and projection below then work in memory on
            // the loaded entities and their navigation properties.
            var results = query.ToList();
            return results.Where(p => listaSetores.Contains((int)p.IdSetor))
                .Select(p => new OBLEVO.Entities.Models.Documento
                {
                    Cliente = new Cliente { NomeCliente = p.Cliente.NomeCliente },
                    Setor = new Setor { NomeSetor = p.Setor.NomeSetor },
                    Lote = new Lote
                      {
                          NumeroLote = p.Lote.NumeroLote,
                          Caixa = new Caixa
                          {
                              NumeroCaixa = p.Lote.Caixa.NumeroCaixa,
                          }

                      },
                    DescricaoDocumento = p.DescricaoDocumento,
                    Disponivel = p.Disponivel,
                    IdDocumento = p.IdDocumento
                }).ToList();


        }

        public List<Cliente> ObtemTodosClientes()
        {
            ClienteBusiness clienteBusiness = new ClienteBusiness();
            // Passes this instance's context, so the clients are read through the same
            // DataContext.
            var clientes = clienteBusiness.ObterTodos(db);
            return clientes;
        }

        /// <summary>
        /// Returns a one-element list holding the user's own client. The user must have an
        /// IdCliente, because the cast from the nullable value throws when it is null.
        /// </summary>
        public List<Cliente> ObtemTodosClientesDoUsuarioLogado(string idUsuario)
        {
            UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
            var usuario = usuarioBusiness.GetSingle(idUsuario);

            ClienteBusiness clienteBusiness = new ClienteBusiness();
            var cliente = clienteBusiness.ObterUm((int)usuario.IdCliente);

            return new List<Cliente>() { cliente };


        }

        public List<Descritor> ObtemTodosDescritor()
        {
            DescritorBusiness descritorBusiness = new DescritorBusiness();
            var descritores = descritorBusiness.ObterTodos();
            return descritores.ToList();
        }

        public List<ClienteTipoDocumento> ObtemTodosTipoDocumentos()
        {
            return new List<ClienteTipoDocumento>();
        }

        public List<ClienteTipoDocumento> ObtemTodosClienteTipoDocumentos()
        {
            ClienteTipoDocumentoBusiness ctdb = new ClienteTipoDocumentoBusiness();
            var ctd = ctdb.ObtemTodosComInclude();
            return ctd.ToList();
        }

        public List<Lote> ObtemTodosLotes()
        {
            LoteBusiness loteBusiness = new LoteBusiness();
            var lotes = loteBusiness.ObterTodos();
            return lotes.ToList();
        }

        public List<Setor> ObtemTodosSetores()
        {
            SetorBusiness setorBusiness = new SetorBusiness();
            var setores = setorBusiness.ObtemTodosComInclude();
            return setores.ToList();
        }

        /// <summary>
        /// Delegates to ClienteTipoDocumentoBusiness, which resolves the document types available
        /// to the given sector.
        /// </summary>
        public List<TipoDocumento> CarregaTiposDocumentos(int idSetor)
        {
            ClienteTipoDocumentoBusiness business = new ClienteTipoDocumentoBusiness();
            var list = business.CarregaTipoDocumentoDoSetor(idSetor);
            return list;
        }

        /// <summary>
        /// Adds one empty field per descriptor configured for the document's type, without saving.
        /// The document's CampoDocumento collection must already exist.
        /// </summary>
        public void InsereDescritoresNoDocumento(Documento documento)
        {
            var ctdd = new ClienteTipoDocumentoDescritorBusiness();

            var list = ctdd.ObtemTodosDescritoresDoTipoDocumento(documento.IdClienteTipoDocumento);
            foreach (var d in list)
            {
                documento.CampoDocumento.Add(new CampoDocumento { IdDescritor = d.IdDescritor });
            }

        }

        public IEnumerable<Lote> ObtemTodosLotesDeUmCliente(Cliente cliente)
        {
            var lb = new LoteBusiness();
            return lb.ObtemTodosDeUmCliente(cliente);
        }

        public IEnumerable<Caixa> ObtemTodasCaixasDeUmCliente(Cliente cliente)
        {
            var caixaBusiness = new CaixaBusiness();
            return caixaBusiness.ObtemTodosDeUmCliente(cliente);
        }

        public Caixa ObtemMaiorCaixaDoCliente(Cliente cliente)
        {
            var caixaBusiness = new CaixaBusiness();
            return caixaBusiness.MaiorDeUmCliente(cliente);
        }
        /// <summary>
        /// A box whose Lote collection is null counts as holding 0 lots.
        /// </summary>
        internal int RecuperarQuantidadeDeLotesDeUmaCaixa(Caixa item)
        {
            if (item.Lote == null) return 0;
            return item.Lote.Count();
        }

        /// <summary>
        /// Takes the 10 most recently created documents by DataCriacaoDocumento, with client, type
        /// and lot attached.
        /// </summary>
        public List<Documento> ObtemTodosUltimosCadastrados()
        {
            var documentos = repositorio.GetAll("Cliente", "ClienteTipoDocumento", "Lote");
            var ult10 = documentos.OrderByDescending(p => p.DataCriacaoDocumento).Take(10);
            return ult10.ToList();
        }

        /// <summary>
        /// Builds the form model for a document type. Required descriptors get " - Obrigatório"
        /// appended to their label, and a barcode entry with id 99999 is always appended last. The
        /// keys posted back from this form are what InserirDocumento and PesquisaDeDocumentos
        /// expect.
        /// </summary>
        public List<DescritorDTO> ObtemDescritoresDocumento(int idClienteTipoDocumento)
        {
            List<DescritorDTO> lista = new List<DescritorDTO>();

            //Obtém todos os descritores definidos como obrigatórios para o Tipo de Documento
            var list = new ClienteTipoDocumentoDescritorBusiness().ObtemTodosComInclude(idClienteTipoDocumento, db);

            foreach (var descritor in list)
            {
                lista.Add(new DescritorDTO
                {
                    idDescritor = descritor.IdDescritor,
                    NomeDescritor = descritor.Descritor.NomeDescritor + (descritor.Requerido ? " - Obrigatório" : ""),
                    ValorDescritor = "",
                    TipoDescritor = (int)descritor.Descritor.TipoDadoDescritor,
                    TamanhoMaximo = descritor.Descritor.TamanhoMaximo
                });
            }
            // Id 99999 marks the barcode entry, which is stored on the document itself rather than
            // in CampoDocumento. InserirDocumento and PesquisaDeDocumentos both check for this
            // key.
            lista.Add(new DescritorDTO
            {
                idDescritor = 99999,
                NomeDescritor = "Código de Barras",
                ValorDescritor = ""
            });
            return lista;
        }

        /// <summary>
        /// Creates a document when idDocumento is 0 or less, and otherwise edits the existing one.
        /// The steps run in order: validate the required descriptors and the date, stage the
        /// document and its field rows on db, then save them all with one SaveChanges. The
        /// dictionary keys are descriptor ids as strings, plus "99999" for the barcode. The return
        /// value is the document's id, which a new document only has after the save.
        /// </summary>
        public int InserirDocumento(int idDocumento, int idLote, int idCliente, int idSetor, DateTime dataDoDocumento, int idClienteTipoDocumento, IDictionary<string, string> descritores)
        {
            //Analisando o tipo de Documento para determinar se algum descritor está sendo requerido
            VerificarPreenchimentoDosDescritores(idClienteTipoDocumento, descritores);

            Documento documento = new Documento();

            #region Validações

            DateTime dateTime = DateTime.Now;
            // Rejects any date later than the current moment, before anything is staged, so a
            // rejected call leaves db unchanged.
            if (dataDoDocumento > dateTime)
            {
                throw new Exception("A Data Não pode ser maior que a data atual.");
            }

            VerificarSeExisteUmDocumentoComOsMesmosDescritoresEmprestado(idClienteTipoDocumento, descritores);



            #endregion

            // Editing only updates the date, the description, the barcode and the field values.
            // Client, sector, lot and type keep their stored values even when other ids are
            // passed.
            if (idDocumento > 0)
            {
                //Estamos editando um documento

                documento = ObterUmDBContext(idDocumento);
                documento.DataDoDocumento = dataDoDocumento;
            }
            else
            {
                //Ação de Inserir
                documento.IdCliente = idCliente;
                documento.IdSetor = idSetor;
                documento.DataCriacaoDocumento = DateTime.Now;
                documento.DataDoDocumento = dataDoDocumento;
                documento.IdClienteTipoDocumento = idClienteTipoDocumento;

                documento.IdLote = idLote;
                documento.Disponivel = true;
                // The sequence number is taken from documents already saved in the lot, so it is
                // computed before this new document is added to the context.
                documento.SequencialNoLote = ObterProximoSequencial(idLote);
                db.Documento.Add(documento);
            }

            var descricaoDocumento = new StringBuilder();
            // Each non-barcode entry updates or stages one CampoDocumento and contributes one
            // description line. Example: {"99999":"X1", "5":"abc"}, where descriptor 5 is named
            // Ano, sets the barcode to X1 and the description to "ANO: <b>ABC</B> <BR />" plus a
            // line break.
            foreach (var descritor in descritores)
            {
                if (descritor.Key == "99999")
                {
                    documento.CodeDeBarrasDocumento = descritor.Value;
                }
                else
                {
                    // A key that is not numeric throws FormatException here, after the document
                    // has already been staged but before SaveChanges.
                    descricaoDocumento.AppendLine(AtualizaDescritorDocumento(documento.IdDocumento, Convert.ToInt32(descritor.Key), descritor.Value) + "<BR />");
                }
            }

            // The description is rebuilt in full from the values posted with this call, so a
            // descriptor left out of the dictionary drops out of the description text.
            documento.DescricaoDocumento = descricaoDocumento.ToString();

            // This single save writes the new or edited document together with every
            // CampoDocumento staged by AtualizaDescritorDocumento.
            db.SaveChanges();

            return documento.IdDocumento;
        }

        


        private bool VerificarSeExisteUmDocumentoComOsMesmosDescritoresEmprestado(int idClienteTipoDocumento, IDictionary<string, string> descritores)
        {
            return true;
        }

        /// <summary>
        /// Returns the highest SequencialNoLote in the lot plus one. Example: a lot holding
        /// sequences 1 to 7 gives 8. An empty lot makes FirstOrDefault yield 0, so the result is 1,
        /// and a query failure also falls back to 1.
        /// </summary>
        private int ObterProximoSequencial(int idLote)
        {
            int seqLote = 0;
            try
            {
                //Verificando o último número do seq no Documento
                seqLote = db.Documento
                    .Where(d => d.IdLote == idLote)
                    .OrderByDescending(d => d.SequencialNoLote)
                    .Select(d => d.SequencialNoLote)
                    .FirstOrDefault() + 1;
            }
            catch
            {
                seqLote = 1;
            }

            return seqLote;
        }


        /// <summary>
        /// Every descriptor marked Requerido for the type must be present as a key in the
        /// dictionary with a non-empty value. An absent key throws from the dictionary indexer, and
        /// an empty or null value throws the Exception below.
        /// </summary>
        private void VerificarPreenchimentoDosDescritores(int idClienteTipoDocumento, IDictionary<string, string> descritores)
        {
            //Analisando o tipo de Documento para determinar se algum descritor está sendo requerido
            var list = new ClienteTipoDocumentoDescritorBusiness().ObtemTodosComInclude(idClienteTipoDocumento, db);

            foreach (var descritorDoTipo in list)
            {
                if (descritorDoTipo.Requerido)
                {
                    //Verifica se foi preenchido na tela
                    if (string.IsNullOrEmpty(descritores[descritorDoTipo.IdDescritor.ToString()]))
                    {
                        throw new Exception("Descritor Obrigatório não preenchido");
                    }
                }
            }
        }

        /// <summary>
        /// Updates the field's value, or adds a new field to the context without saving. It returns
        /// the upper-case HTML fragment that goes into the description, with the value stored
        /// upper-case and HTML-encoded there.
        /// </summary>
        private string AtualizaDescritorDocumento(int idDocumento, int idDescritor, string Valor)
        {
            // The lookup goes through this instance's db, so a field it finds is tracked by the
            // same context that InserirDocumento saves.
            var campoDocumentoBusiness = new CampoDocumentoBusiness();
            var campoDocumento = campoDocumentoBusiness.ObtemUmComIncludeDoDescritor(idDocumento, idDescritor, db);
            if (campoDocumento == null)
            {
                campoDocumento = new CampoDocumento()
                {
                    IdDocumento = idDocumento,
                    IdDescritor = idDescritor
                };
            }
            campoDocumento.ValorCampo = Valor.ToUpperInvariant();
            // Only a field that has never been saved (id 0 or less) is added to the context. An
            // existing field is already tracked, so changing its value is enough for the save.
            if (campoDocumento.IdCampoDocumento <= 0)
            {
                db.CampoDocumento.Add(campoDocumento);
            }

            // Loads the descriptor when the field has none attached, because its name is needed
            // for the returned fragment.
            if (campoDocumento.Descritor == null)
            {
                campoDocumento.Descritor = new DescritorBusiness().ObterUm(campoDocumento.IdDescritor);
            }
            return (campoDocumento.Descritor.NomeDescritor + ": <b>").ToUpperInvariant() + WebUtility.HtmlEncode(campoDocumento.ValorCampo) + "</B> ";
        }

        /// <summary>
        /// Returns the lot's documents with the highest sequence number first. TemAnexo is true
        /// when at least one DocumentoDigital row exists, and the type name requires
        /// ClienteTipoDocumento.TipoDocumento, which is loaded here.
        /// </summary>
        public List<DocumentoDTO> ObterListaDocumentosPorLote(int idLote)
        {
            List<DocumentoDTO> lstRetorno = new List<DocumentoDTO>();

            //Obtendo todos os documentos de um determinado lote
            var documentos = db.Documento
                .Include("ClienteTipoDocumento")
                .Include("ClienteTipoDocumento.TipoDocumento")
                .Include("DocumentoDigital")
                .Where(d => d.IdLote == idLote)
                .OrderByDescending(d => d.SequencialNoLote)
                .ToList();

            foreach (var documento in documentos)
            {
                lstRetorno.Add(new DocumentoDTO()
                {
                    IdDocumento = documento.IdDocumento,
                    DescricaoDocumento = documento.DescricaoDocumento,
                    DataDocumento = documento.DataDoDocumento.ToString("yyyy-MM-dd"),
                    SequencialDocumentoLote = documento.SequencialNoLote,
                    DescricaoTipoDocumento = documento.ClienteTipoDocumento.TipoDocumento.NomeTipoDocumento,
                    TemAnexo = documento.DocumentoDigital.Count > 0
                });
            }

            return lstRetorno;
        }

        /// <summary>
        /// Convenience overload: passing 0 means no requested number, so the next number after the
        /// client's highest box is used.
        /// </summary>
        public CaixaDTO CriarNovaCaixaCliente(int idCliente)
        {
            return this.CriarNovaCaixaCliente(idCliente, 0);
        }

        /// <summary>
        /// Creates and saves a box for the client. The number is the highest existing box number
        /// plus one, or 1 when the client has no boxes. A positive numeroNovaCaixa replaces that
        /// number only when no box of the client already uses it. Example: highest box 41 gives
        /// "42". Requesting 10 gives "10" if box 10 is free, and "42" if it is taken.
        /// </summary>
        public CaixaDTO CriarNovaCaixaCliente(int idCliente, int numeroNovaCaixa)
        {
            CaixaDTO caixaDTO = null;
            var caixaBusiness = new CaixaBusiness();

            //Verificando todas as caixas do cliente para descobrir a maior e somar 1
            var maiorCaixaDoCliente = caixaBusiness.MaiorDeUmCliente(new Cliente { IdCliente = idCliente });
            int idEstruturaFisica;
            int idGalpao;
            string numeroCaixa = "";

            // With no earlier box, the physical structure comes from the first EstruturaFisica and
            // the warehouse from the client's Galpao. Otherwise both are copied from the client's
            // highest box.
            if (maiorCaixaDoCliente == null)
            {
                numeroCaixa = "1";
                idEstruturaFisica = new EstruturaFisicaBusiness().ObtemPrimeiro().IdEstruturaFisica;
                idGalpao = new GalpaoBusiness().ObtemGalpaoDoCliente(idCliente);
            }
            else
            {
                numeroCaixa = (maiorCaixaDoCliente.NumeroCaixa + 1).ToString();
                idEstruturaFisica = maiorCaixaDoCliente.IdEstruturaFisica;
                idGalpao = maiorCaixaDoCliente.IdGalpao;
            }

            if (numeroNovaCaixa > 0)
            {
                //Devemos validar se essa Caixa já existe
                var caixa = caixaBusiness.ObtemDeUmClientePorNumeroCaixa(idCliente, numeroNovaCaixa);
                if (caixa == null)
                {
                    numeroCaixa = numeroNovaCaixa.ToString();
                }
            }

            var novaCaixa = new Caixa()
            {
                IdCliente = idCliente,
                IdEstruturaFisica = idEstruturaFisica,
                IdGalpao = idGalpao,
                NomeCaixa = numeroCaixa,  //Como é uma New pegamos o Max e somamos 1
                NumeroCaixa = Convert.ToInt32(numeroCaixa),
                NumeroCaixaCliente = numeroCaixa,
                Lote = new List<Lote>()
            };

            // Saved through CaixaBusiness, so IdCaixa below is the value present on novaCaixa
            // after that call.
            caixaBusiness.Salvar(novaCaixa);

            // NumeroCaixa in the DTO is filled from NomeCaixa, which holds the same digits as the
            // number.
            caixaDTO = new CaixaDTO
            {
                IdCaixa = novaCaixa.IdCaixa,
                IdCliente = idCliente,
                NomeCaixa = novaCaixa.NomeCaixa,
                NumeroCaixa = novaCaixa.NomeCaixa,
                Selected = true,
                ListaLotes = new List<LoteDTO>(),
            };

            return caixaDTO;
        }

        /// <summary>
        /// Adds the next lot to an existing box and returns the box with all its lots, with the new
        /// lot selected. It throws when the box is not found or already holds 3 or more lots.
        /// Example: a box with lots "1" and "2" gets lot "3".
        /// </summary>
        public CaixaDTO CriarNovoLoteCliente(int idCliente, int NumeroCaixa)
        {
            CaixaDTO caixaDTO = null;

            var loteBusiness = new LoteBusiness();
            var caixaBusiness = new CaixaBusiness();

            var caixa = caixaBusiness.ObtemDeUmClientePorNumeroCaixa(idCliente, NumeroCaixa);

            if (caixa == null)
            {
                throw new Exception("Caixa não Encontrada.");
            }

            //Garantindo que não existem mais de 3 lotes já cadastrados na caixa selecioanda.
            if (caixa.Lote.Count >= 3)
            {
                throw new Exception("Caixa Cheia. É Necessário criar uma nova Caixa.");
            }

            int ultimoLote = 0;
            try
            {
                // A box with no lots makes FirstOrDefault return null, and reading NumeroLote then
                // throws. The catch turns that into 0, so the first lot is "1". A non-numeric lot
                // number also falls back to 0.
                ultimoLote = Convert.ToInt32(caixa.Lote.OrderByDescending(p => p.NumeroLote).FirstOrDefault().NumeroLote);

            }
            catch
            {
                ultimoLote = 0;
            }

            // The lot's number and its name are set to the same text.
            var novoLote = new Lote()
            {
                IdCaixa = caixa.IdCaixa,
                NumeroLote = (ultimoLote + 1).ToString(),
                NomeLote = (ultimoLote + 1).ToString()
            };

            loteBusiness.Salvar(novoLote);

            caixaDTO = new CaixaDTO
            {
                IdCaixa = caixa.IdCaixa,
                IdCliente = idCliente,
                NomeCaixa = caixa.NomeCaixa,
                NumeroCaixa = caixa.NomeCaixa,
                Selected = true,
                ListaLotes = new List<LoteDTO>(),
            };
            // Lists the lots already on the loaded box as unselected, then appends the new lot as
            // selected.
            foreach (var lote in caixa.Lote)
            {
                caixaDTO.ListaLotes.Add(new LoteDTO
                {
                    idCaixa = caixa.IdCaixa,
                    idLote = lote.IdLote,
                    NomeLote = lote.NomeLote,
                    NumeroLote = lote.NumeroLote,
                    NumeroLoteCliente = lote.NumeroLote,
                    Selected = false
                });
            }
            caixaDTO.ListaLotes.Add(new LoteDTO
            {
                idCaixa = caixa.IdCaixa,
                idLote = novoLote.IdLote,
                NomeLote = novoLote.NomeLote,
                NumeroLote = novoLote.NumeroLote,
                NumeroLoteCliente = novoLote.NumeroLote,
                Selected = true
            });

            return caixaDTO;
        }

        /// <summary>
        /// The document must exist and its lot must have a numeric NumeroLote, because both are
        /// read without checks. The descriptor list holds the filled fields plus the barcode entry
        /// 99999, which holds "" when no barcode is stored.
        /// </summary>
        public DocumentoDTO ObterDocumentoComDescritores(int idDocumento)
        {
            //Obtendo o Documento
            var documento = ObterUmComIncludes(idDocumento);
            var retorno = new DocumentoDTO()
            {
                IdDocumento = documento.IdDocumento,
                DescricaoDocumento = documento.DescricaoDocumento,
                DataDocumento = documento.DataDoDocumento.ToString("yyyy-MM-dd"),
                SequencialDocumentoLote = documento.SequencialNoLote,
                Descritores = new List<DescritorDTO>(),
                IdTipoDocumento = documento.IdClienteTipoDocumento,
                DescricaoTipoDocumento = documento.ClienteTipoDocumento.TipoDocumento.NomeTipoDocumento,
                NumeroCaixa = documento.Lote.Caixa.NumeroCaixa,
                NumeroLote = Convert.ToInt32(documento.Lote.NumeroLote)
            };

            var listaDescritoresPreenchidos = RetornaListaDescritoresPreenchidos(idDocumento);
            retorno.Descritores = listaDescritoresPreenchidos;

            retorno.Descritores.Add(new DescritorDTO
            {
                idDescritor = 99999,
                NomeDescritor = "Código de Barras",
                Obrigatorio = false,
                ValorDescritor = documento.CodeDeBarrasDocumento == null ? "" : documento.CodeDeBarrasDocumento
            });

            return retorno;
        }


        /// <summary>
        /// Rebuilds the description from the stored field rows rather than returning
        /// DescricaoDocumento. Both the name and the value are HTML-encoded here, and case is left
        /// unchanged.
        /// </summary>
        public StringBuilder ObterDescricaoCompletaDocumento(int idDocumento)
        {
            StringBuilder descricao = new StringBuilder();
            var cdb = new CampoDocumentoBusiness();
            var campoDocumento = cdb.ObtemTodosComIncludeDoDescritor(idDocumento);
            foreach (var campo in campoDocumento)
            {
                descricao.AppendLine($@"{WebUtility.HtmlEncode(campo.Descritor.NomeDescritor)}: <strong>{WebUtility.HtmlEncode(campo.ValorCampo)}</strong> <br>");
            }
            return descricao;
        }
        public List<DocumentoDTO> PesquisaDeDocumentos(int idCliente, int idSetor, int idClienteTipoDocumento, string IdUsuario, IDictionary<string, string> descritores)
        {


            // Only int values are interpolated into this text. The distinct is needed because the
            // inner join to CampoDocumento yields one row for each field of the document.
            var Query = $@"select distinct                                                         
                                                        d.*                                                   
                                        from documento d 
                                        inner join CampoDocumento c on c.IdDocumento = d.IdDocumento
                                        where d.IdCliente = {idCliente}
                                        and d.IdClienteTipoDocumento = {idClienteTipoDocumento}
                                        and d.IdSetor = {idSetor} 
                                        and d.Expurgado = 0";

            var parametros = new List<object>();

            foreach (var descritor in descritores)
            {
                if (string.IsNullOrEmpty(descritor.Value))
                { continue; }

                try
                {
                    // Reached only when the key parses as an integer, which is what lets it be
                    // placed directly into the SQL text below.
                    Convert.ToInt32(descritor.Key);
                }
                catch
                {
                    continue;
                }
                // Parameter names follow the count of parameters added so far, so the names stay
                // unique and in step with the array that is passed to SqlQuery.
                var nomeParametro = "@p" + parametros.Count;
                if (descritor.Key == "99999")
                {
                    Query += $@" and d.CodeDeBarrasDocumento = {nomeParametro}";
                    parametros.Add(new SqlParameter(nomeParametro, descritor.Value));
                    continue;
                }

                Query += $@" and
                                                exists(select 1 from CampoDocumento c1 
                                                       where c1.IdDocumento = d.IdDocumento 
						                                               and c1.IdDescritor = {descritor.Key}
						                                               and c1.ValorCampo like {nomeParametro} )";
                // Values are stored upper-cased by AtualizaDescritorDocumento, so the search text
                // is upper-cased to match.
                parametros.Add(new SqlParameter(nomeParametro, "%" + descritor.Value.ToUpper() + "%"));

            }

            // SqlQuery materialises Documento entities through db, with no eager loading.
            // PreencherDocumentoDTO later reads their navigation properties.
            var result = db.Documento.SqlQuery(Query, parametros.ToArray()).ToList();

            //Analisando o Usuario dependendo do perfil
            result = DosSetoresDoUsuario(result, IdUsuario);

            var list = PreencherDocumentoDTO(result);
            return list;
        }

        /// <summary>
        /// Converts each document into a row for the screen, running extra queries per item for its
        /// loan OS, attachment, purge request and filled descriptors. Every item must have
        /// Lote.Caixa, a numeric Lote.NumeroLote, ClienteTipoDocumento.TipoDocumento and Setor
        /// reachable.
        /// </summary>
        private List<DocumentoDTO> PreencherDocumentoDTO(List<Documento> documentos)
        {
            var list = new List<DocumentoDTO>();

            foreach (var item in documentos)
            {
                string emprestadoCom = "";
                // A document with Disponivel false counts as lent. The borrower text is filled
                // only when a related service order is found.
                if (!item.Disponivel)
                {
                    //Agora vamos verificar se consta que este documento está emprestado de forma física, por enquanto não ligado a uma OS física.

                    var osb = new OrdemServicoBusiness();
                    var osEmprestada = osb.ObtemOSRelacionadaADocumento(item.IdDocumento);
                    if (osEmprestada != null)
                    {
                        if (osEmprestada.SolicitanteUser != null && !string.IsNullOrEmpty(osEmprestada.SolicitanteUser.Nome))
                        {
                            emprestadoCom = "Requisitado por " + osEmprestada.SolicitanteUser.Nome + ". Com " + osEmprestada.NomeOrdemServico;
                        }
                        else
                        {
                            emprestadoCom = "Com " + osEmprestada.NomeOrdemServico;
                        }
                    }
                }


                var documentoDigital = new DocumentoDigitalBusiness().ObtemUmDeUmDocumento(item.IdDocumento);

                var temAnexo = documentoDigital != null;

                //Marcado para Expurgo
                string jaFoiMarcadoParaExpurgo = this.ExisteExpurgoDocumento(item.IdDocumento);

                var jaFoiMarcadoParaExpurgoBool = jaFoiMarcadoParaExpurgo != "";

                var doc = new DocumentoDTO()
                {
                    IdDocumento = item.IdDocumento,
                    DescricaoDocumento = item.DescricaoDocumento,
                    DataDocumento = item.DataDoDocumento.ToString("yyyy-MM-dd"),
                    SequencialDocumentoLote = item.SequencialNoLote,
                    NumeroCaixa = item.Lote.Caixa.NumeroCaixa,
                    NumeroLote = Convert.ToInt32(item.Lote.NumeroLote),
                    DescricaoTipoDocumento = item.ClienteTipoDocumento.TipoDocumento.NomeTipoDocumento,
                    Emprestado = item.Disponivel == false ? 1 : 0,
                    EmprestadoCom = emprestadoCom,
                    CssTelaPesquisa = jaFoiMarcadoParaExpurgoBool ? "aguardandoExpurgo" : emprestadoCom == "" ? "" : "documento-emprestado",
                    TemAnexo = temAnexo,
                    NomeSetor = item.Setor.NomeSetor,
                    JaFoiMarcadoParaExpurgo = jaFoiMarcadoParaExpurgoBool,
                    DetalheExpurgoDocumento = jaFoiMarcadoParaExpurgo,
                    Descritores = new List<DescritorDTO>()

                };
                var listaDescritoresPreenchidos = RetornaListaDescritoresPreenchidos(item.IdDocumento);
                doc.Descritores = listaDescritoresPreenchidos;
                list.Add(doc);
            }

            return list;
        }

        /// <summary>
        /// Reads the first purge request of the document. An approved request returns the
        /// approver's name and approval time, a pending one returns "Requisitado Expurgo", and no
        /// request returns "". An approved request needs both DataAprovacao and an existing
        /// approver user.
        /// </summary>
        private string ExisteExpurgoDocumento(int idDocumento)
        {
            var expurgos = db.ExpurgoDocumento.Where(e => e.IdDocumento == idDocumento);
            var expurgo = expurgos.FirstOrDefault();
            if (expurgo != null)
            {
                if (expurgo.AprovadoParaExpurgo)
                {
                    var usuario = new UsuarioBusiness().ObterUmComIncludes(expurgo.IdUsuarioAprovacao);
                    return "Aprovado Expurgo por " + usuario.Nome + " em " + expurgo.DataAprovacao.Value.ToString("dd/MM/yyyy HH:mm");
                }
                else
                {
                    return "Requisitado Expurgo";
                }
            }
            return "";
        }

        /// <summary>
        /// Documents of one lot in the client and sector, not purged, narrowed to the user's
        /// sectors and capped at 100. The cap is applied after the sector filter, so up to 100
        /// visible documents remain.
        /// </summary>
        public List<DocumentoDTO> PesquisaDeDocumentos(int idCliente, int idSetor, string IdUsuario, int idLote)
        {
            var querylote = db.Documento.Include("ClienteTipoDocumento")
                .Include("ClienteTipoDocumento.TipoDocumento")
                .Include("Lote").Include("Lote.Caixa")
                .Where(d => d.IdCliente == idCliente && d.IdSetor == idSetor && d.IdLote == idLote && d.Expurgado == false);
            var lstDocumentos = querylote.ToList();

            //Analisando o Usuario dependendo do perfil
            lstDocumentos = DosSetoresDoUsuario(lstDocumentos, IdUsuario);

            //Faz a pesquisa
            var result = lstDocumentos.Take(100).ToList();

            var list = this.PreencherDocumentoDTO(result);

            return list;
        }


        /// <summary>
        /// With a user id, keeps the documents of that user's sectors; a user with no sectors, or
        /// no user, keeps them all.
        /// </summary>
        private static List<Documento> DosSetoresDoUsuario(List<Documento> documentos, string IdUsuario)
        {
            if (string.IsNullOrEmpty(IdUsuario))
                return documentos;
            Usuario usuario = new UsuarioBusiness().ObterUmComIncludes(IdUsuario);
            List<int> listaSetores = usuario.UsuarioSetor.Select(setores => setores.IdSetor).ToList();
            if (listaSetores.Count > 0)
                return documentos.Where(p => listaSetores.Contains((int)p.IdSetor)).ToList();
            return documentos;
        }

        /// <summary>
        /// Returns a list because nothing here enforces that a client's box numbers are unique. The
        /// lots are eager-loaded.
        /// </summary>
        public List<Caixa> ObtemCaixa(int idCliente, int NumeroCaixa)
        {
            //Retornando todas as caixas do cliente.

            var caixas = db.Caixa.Include("Lote").Where(c => c.IdCliente == idCliente && c.NumeroCaixa == NumeroCaixa);
            return caixas.ToList();
        }

        /// <summary>
        /// Removes the document's fields and then the document, and commits both with one
        /// SaveChanges, so either both deletions are written or neither is. The document must
        /// exist.
        /// </summary>
        public void ExcluirDocumento(int idDocumento)
        {
            //Excluir Descritores

            var descritores = db.CampoDocumento.Where(c => c.IdDocumento == idDocumento);

            db.CampoDocumento.RemoveRange(descritores.ToList());

            //Excluir Documento

            var doc = db.Documento.Where(d => d.IdDocumento == idDocumento);
            db.Documento.Remove(doc.FirstOrDefault());

            db.SaveChanges();

        }

        /// <summary>
        /// Lists lent documents (Disponivel false) of the client. An idSetor of 0 covers every
        /// sector. No Expurgado filter is applied, and the result is narrowed to the user's sectors
        /// and capped at 100.
        /// </summary>
        public List<DocumentoDTO> ListagemDeDocumentosEmprestados(int idCliente, int idSetor, string IdUsuario)
        {
            var lstDocumentos = new List<Documento>();

            if (idSetor == 0)
            {
                var querydocumento = db.Documento.Include("ClienteTipoDocumento")
                    .Include("ClienteTipoDocumento.TipoDocumento")
                    .Include("Lote").Include("Lote.Caixa")
                    .Where(d => d.IdCliente == idCliente && d.Disponivel == false);
                lstDocumentos = querydocumento.ToList();
            }
            else
            {
                var querydocumento = db.Documento.Include("ClienteTipoDocumento")
                    .Include("ClienteTipoDocumento.TipoDocumento")
                    .Include("Lote").Include("Lote.Caixa")
                    .Where(d => d.IdCliente == idCliente && d.IdSetor == idSetor && d.Disponivel == false);
                lstDocumentos = querydocumento.ToList();
            }


            //Analisando o Usuario dependendo do perfil
            lstDocumentos = DosSetoresDoUsuario(lstDocumentos, IdUsuario);

            //Faz a pesquisa
            var result = lstDocumentos.Take(100).ToList();

            var list = this.PreencherDocumentoDTO(result);

            return list;
        }

        /// <summary>
        /// Files one pending purge request per document id, with no approval date and an empty
        /// approver. Each request is saved on its own, so a failure partway through keeps the
        /// earlier requests. A repeated id creates another request, and the readers here only use
        /// the first one.
        /// </summary>
        public void EnviarDocumentosParaExpurgo(int[] ListaDocumentos)
        {
            //Vamos criar uma requisiçào aguardando aprovação para cada item desta lista

            foreach (var item in ListaDocumentos)
            {
                var expurgo = new ExpurgoDocumento();
                expurgo.IdDocumento = item;
                expurgo.DataAprovacao = null;
                expurgo.IdUsuarioAprovacao = "";
                db.ExpurgoDocumento.Add(expurgo);
                db.SaveChanges();
            }

        }

        /// <summary>
        /// Lists up to 20 non-purged documents of the user's client that have a purge request still
        /// awaiting approval. The user must exist, because their IdCliente is read directly.
        /// </summary>
        public List<DocumentoDTO> ListarDocumentosParaExpurgo(string idUsuario)
        {


            var usuario = new UsuarioBusiness().ObterUmComIncludes(idUsuario);
            var Query = $@"select distinct top 20                                                         
                                                        d.*                                                   
                                        from documento d 
                                        inner join CampoDocumento c on c.IdDocumento = d.IdDocumento
                                        where d.IdCliente = {usuario.IdCliente}
                                        and d.Expurgado = 0
                                        and exists (select 1 from expurgoDocumento where IdDocumento = d.IdDocumento and AprovadoParaExpurgo = 0)";

            var result = db.Documento.SqlQuery(Query).ToList();

            var list = this.PreencherDocumentoDTO(result);

            return list;
        }

        /// <summary>
        /// Marks the first purge request of each document as approved, recording the time and the
        /// approving user. Each document is saved separately, and a document with no request throws
        /// when its request is accessed, leaving the earlier approvals saved.
        /// </summary>
        public void AprovarExpurgo(int[] ListaDocumentos, string idUsuario)
        {
            foreach (var idDocumento in ListaDocumentos)
            {
                var expurgos = db.ExpurgoDocumento.Where(e => e.IdDocumento == idDocumento);
                //Obter Expurgo do Documento
                var expurgo = expurgos.FirstOrDefault();
                //Alterar para aprovado
                expurgo.DataAprovacao = DateTime.Now;
                expurgo.IdUsuarioAprovacao = idUsuario;
                expurgo.AprovadoParaExpurgo = true;
                db.SaveChanges();
            }

        }

        /// <summary>
        /// Lists up to 20 non-purged documents of the client and sector that have an approved purge
        /// request, ready for ExpurgarDocumentos. Only int values go into the SQL text.
        /// </summary>
        public List<DocumentoDTO> ObtemTodosDoClienteSetorAprovadosParaExpurgo(int idCliente, int idSetor)
        {
            var Query = $@"select distinct top 20                                                         
                                                        d.*                                                   
                                        from documento d 
                                        inner join CampoDocumento c on c.IdDocumento = d.IdDocumento
                                        where d.IdCliente = {idCliente} and d.idSetor = {idSetor}
                                        and d.Expurgado = 0
                                        and exists (select 1 from expurgoDocumento where IdDocumento = d.IdDocumento and AprovadoParaExpurgo = 1)";

            var result = db.Documento.SqlQuery(Query).ToList();

            var list = this.PreencherDocumentoDTO(result);

            return list;
        }

        /// <summary>
        /// The final purge step: loads each document through the repository, sets Expurgado, and
        /// saves it through the same repository. It does not check that the document has an
        /// approved request.
        /// </summary>
        public void ExpurgarDocumentos(int[] ListaDocumentos)
        {

            foreach (var idDocumento in ListaDocumentos)
            {
                var documento = ObterUm(idDocumento);
                documento.Expurgado = true;
                Salvar(documento);
            }

        }
    }
}
