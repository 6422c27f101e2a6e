/*
 * Entity Framework context over the container tables, with one DbSet per entity in Entities.cs,
 * bound to the connection string named ContainerverwaltungEntities in the application
 * configuration.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Daten
{
    public class ContainerverwaltungEntities : DbContext
    {
        static ContainerverwaltungEntities()
        {
            // A null initializer means EF never creates or alters the database, so the tables must
            // already exist.
            Database.SetInitializer<ContainerverwaltungEntities>(null);
        }

        public ContainerverwaltungEntities()
            : base("name=ContainerverwaltungEntities")
        {
        }

        public virtual DbSet<Kunde> Kunde { get; set; }
        public virtual DbSet<Container> Container { get; set; }
        public virtual DbSet<Anschrift> Anschrift { get; set; }
        public virtual DbSet<Anforderung> Anforderung { get; set; }
        public virtual DbSet<WiederkehrendeAnforderung> WiederkehrendeAnforderung { get; set; }
        public virtual DbSet<Tour> Tour { get; set; }
        public virtual DbSet<Vorgang> Vorgang { get; set; }
        public virtual DbSet<Settings> Settings { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without the pluralizing convention, table names equal the class names, e.g. Kunde.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }
    }
}
