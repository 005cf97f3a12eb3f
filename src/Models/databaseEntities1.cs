/*
 * Entity Framework context over the connection string named databaseEntities1, exposing users,
 * panels (admin rows), voters, candidates and registration requests. It never creates or changes
 * the database itself. The tables come from schema.sql, which Application_Start and the test
 * constructor run before use.
 */
using System.Data.Entity;

namespace OnlineVoting.Models
{
    public class databaseEntities1 : DbContext
    {
        static databaseEntities1()
        {
            // A null initializer stops EF from creating, checking or migrating the database, so a
            // missing table fails only when it is queried.
            Database.SetInitializer<databaseEntities1>(null);
        }

        public databaseEntities1()
            : base("name=databaseEntities1")
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<admin> admins { get; set; }
        public DbSet<Voter> Voters { get; set; }
        public DbSet<Candidate> Candidates { get; set; }
        public DbSet<RegistrationRequest> RegistrationRequests { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<User>().HasKey(u => u.name);
            modelBuilder.Entity<admin>().HasKey(a => a.Panel_Id);
            // The composite keys let one person be a voter, candidate or requester in many panels,
            // but only once in each panel.
            modelBuilder.Entity<Voter>().HasKey(v => new { v.Panel_Id, v.Voter_Id });
            modelBuilder.Entity<Candidate>().HasKey(c => new { c.Panel_Id, c.Candidate_Id });
            modelBuilder.Entity<RegistrationRequest>().HasKey(r => new { r.Panel_Id, r.Registerer_Id });
        }
    }
}
