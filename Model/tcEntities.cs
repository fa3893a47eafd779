/*
 * Entity Framework 6 context over the connection string named tcEntities, with one set per model
 * table.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Model
{
    /// <summary>
    /// 数据库上下文，表名与实体类名相同
    /// </summary>
    public class tcEntities : DbContext
    {
        static tcEntities()
        {
            // A null initializer means EF never creates or changes the database, so the schema
            // must already exist.
            Database.SetInitializer<tcEntities>(null);
        }

        /// <summary>
        /// The name= form requires that connection string in config, and EF throws if it is
        /// missing.
        /// </summary>
        public tcEntities() : base("name=tcEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, EF would map each class to a pluralized table name. Removing it keeps
            // table names equal to class names, which BaseDao.GetEntityByQuery relies on when it
            // builds "select * from [TypeName]".
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public DbSet<Sys_Admin> Sys_Admin { get; set; }
        public DbSet<Sys_Role> Sys_Role { get; set; }
        public DbSet<Sys_Menu> Sys_Menu { get; set; }
        public DbSet<Sys_Permission> Sys_Permission { get; set; }
        public DbSet<Sys_OperLog> Sys_OperLog { get; set; }
        public DbSet<Sys_OperLogDtl> Sys_OperLogDtl { get; set; }
        public DbSet<User_Users> User_Users { get; set; }
    }
}
