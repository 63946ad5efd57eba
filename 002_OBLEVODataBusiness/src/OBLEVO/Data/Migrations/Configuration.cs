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

        protected override void Seed(DataContext.DataContext context)
        {
            
        }
    }
}
