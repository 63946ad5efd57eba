/*
 * Defines the Entity Framework context for the application's tables and SQL views, built on the
 * ASP.NET Identity context with Usuario as the user type. The constructor registers the
 * migrate-to-latest initializer. On first use, that initializer applies pending migrations and
 * then runs the migrations seed, which calls ApplicationDbInitializer.Semear to create the roles
 * and the administrator. OnModelCreating keeps table names singular and turns off cascade delete
 * by convention.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using OBLEVO.Data.Migrations;
using OBLEVO.Entities.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace OBLEVO.Data.DataContext
{
    public class DataContext : IdentityDbContext<Usuario>
    {
        /// <summary>
        /// The string goes to DbContext as a connection string name or database name. The
        /// initializer is registered on every construction, but Entity Framework applies it when
        /// the context is first used.
        /// </summary>
        public DataContext()
            : base("OblevoContext")
        {
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<DataContext, Configuration>());
        }
        public virtual DbSet<UsuarioSetor> UsuarioSetor { get; set; }
        public virtual DbSet<Cliente> Cliente { get; set; }
        public virtual DbSet<Endereco> Endereco { get; set; }
        public virtual DbSet<Mantenedora> Mantenedora { get; set; }
        public virtual DbSet<Galpao> Galpao { get; set; }
        public virtual DbSet<Setor> Setor { get; set; }
        public virtual DbSet<Documento> Documento { get; set; }
        public virtual DbSet<TipoDocumento> TipoDocumento { get; set; }
        public virtual DbSet<DocumentoDigital> DocumentoDigital { get; set; }
        public virtual DbSet<EstruturaFisica> EstruturaFisica { get; set; }
        public virtual DbSet<OrdemServico> OrdemServico { get; set; }
        public virtual DbSet<ItemOrdemServico> ItemOrdemServico { get; set; }
        public virtual DbSet<Descritor> Descritor { get; set; }
        public virtual DbSet<CampoDocumento> CampoDocumento { get; set; }
        public virtual DbSet<Atividade> Atividade { get; set; }
        public virtual DbSet<Historico> Historico { get; set; }
        public virtual DbSet<GalpaoMantenedora> GalpaoMantenedora { get; set; }        
        public virtual DbSet<ClienteTipoDocumentoDescritor> ClienteTipoDocumentoDescritor { get; set; }
        public virtual DbSet<ClienteTipoDocumento> ClienteTipoDocumento { get; set; }
        public virtual DbSet<Caixa> Caixa { get; set; }
        public virtual DbSet<HistoricoLotesDocumento> HistoricoLotesDocumento { get; set; }
        public virtual DbSet<Lote> Lote { get; set; }
        /// <summary>
        /// One of four entity types from the Views namespace. The migrations seed replaces any
        /// table that has a view's name with a SQL view of that name.
        /// </summary>
        public virtual DbSet<OBLEVO.Entities.Models.Views.OrdemDeServicoPorTipo> OrdemDeServicoPorTipo { get; set; }
        public virtual DbSet<OBLEVO.Entities.Models.Views.RelatorioInventarioCliente> RelatorioInventarioCliente { get; set; }
        public virtual DbSet<Servico> Servico { get; set; }
        public virtual DbSet<Contrato> Contrato { get; set; }
        public virtual DbSet<ItensContrato> ItensContrato { get; set; }
        public virtual DbSet<Fatura> Fatura { get; set; }
        public virtual DbSet<ItensFatura> ItensFatura { get; set; }
        /// <summary>
        /// With pluralization removed, the table is named after the entity type, CodigoDeBarras,
        /// not after this plural property name.
        /// </summary>
        public virtual DbSet<CodigoDeBarras> CodigosDeBarras { get; set; }
        public virtual DbSet<ItensComposicaoFatura> ItensComposicaoFatura { get; set; }
        public virtual DbSet<ExpurgoDocumento> ExpurgoDocumento { get; set; }
        public virtual DbSet<OBLEVO.Entities.Models.Views.DadosCliente> DadosCliente { get; set; }
        public virtual DbSet<OBLEVO.Entities.Models.Views.ResumoCliente> ResumoCliente { get; set; }
        public virtual DbSet<NumeracaoSequencialCaixa> NumeracaoSequencialCaixa { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Each table takes its entity type's name unchanged, such as Cliente, which is the
            // name the SQL of the seeded views queries.
            modelBuilder
            .Conventions
            .Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
            // Required relationships get no cascade delete by convention, so deleting a row that
            // other rows still reference fails at the database instead of removing them.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.OneToManyCascadeDeleteConvention>();
            // Adds the explicit mapping for ResumoCliente, whose rules live in that configuration
            // class.
            modelBuilder.Configurations.Add(new OBLEVO.Entities.Models.Views.ResumoClienteConfiguration());
            // The base call configures the Identity tables for users, roles, user roles, claims
            // and logins.
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Drops and recreates the whole database on every initialization, so all data is lost; it
        /// is not the initializer set in the constructor, whose migrations Seed calls Semear.
        /// </summary>
        public class ApplicationDbInitializer : DropCreateDatabaseAlways<DataContext>
        {
            /// <summary>
            /// Runs this seed on a database that is kept, without dropping it.
            /// </summary>
            public void Semear(DataContext context)
            {
                // Seed is protected, so this public method lets the migrations configuration reuse
                // it with the context it already holds.
                Seed(context);
            }

            protected override void Seed(DataContext context)
            {
                // Both managers work through the given context and are disposed at the end of the
                // block, before the base seed runs.
                using (var userManager = new UserManager<Usuario>(new UserStore<Usuario>(context)))
                using (var roleManager = new RoleManager<IdentityRole>(new RoleStore<IdentityRole>(context)))
                {
                    const string administradorRole = "Administrador";
                    const string funcionarioRole = "Funcionário";
                    const string clienteRole = "Cliente";
                    const string digitadorRole = "Digitador";
                    const string adminSenha = "admin123";

                    // The first name takes the role-name constant. The password Identity stores
                    // comes from the Create call below, which hashes it.
                    var usuario = new Usuario()
                    {
                        Nome = administradorRole,
                        Sobrenome = "Sobre",
                        Email = "admin@admin.com",
                        UserName = "admin",
                        Senha = adminSenha
                    };

                    // criar roles
                    if (!roleManager.RoleExists(administradorRole))
                        roleManager.Create(new IdentityRole(administradorRole));

                    // Each role is created only when it is missing, so running this seed again on
                    // a kept database adds no duplicate roles.
                    if (!roleManager.RoleExists(funcionarioRole))
                        roleManager.Create(new IdentityRole(funcionarioRole));

                    if (!roleManager.RoleExists(clienteRole))
                        roleManager.Create(new IdentityRole(clienteRole));

                    if (!roleManager.RoleExists(digitadorRole))
                        roleManager.Create(new IdentityRole(digitadorRole));

                    // criar usuario e vincular à role
                    var adminResult = userManager.Create(usuario, adminSenha);
                    // Create fails when the user name is already taken, as on a second run, so the
                    // administrator role is linked only to a newly created user.
                    if (adminResult.Succeeded)
                    {
                        userManager.AddToRole(usuario.Id, administradorRole);
                    }
                }
                base.Seed(context);
            }
        }
    }
}
