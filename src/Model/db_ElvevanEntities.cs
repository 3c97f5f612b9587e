/*
 * EF6 context over the News table; it looks up the connection string named db_ElvevanEntities in
 * configuration.
 */
using System.Data.Entity;

namespace Model
{
    public partial class db_ElvevanEntities : DbContext
    {
        public db_ElvevanEntities()
            : base("name=db_ElvevanEntities")
        {
        }

        public virtual DbSet<News> News { get; set; }
    }
}
