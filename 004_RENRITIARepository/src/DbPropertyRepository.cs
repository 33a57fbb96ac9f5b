using System.Data.Entity;
using System.Threading.Tasks;
using RENRITIA.Core.Interfaces.IRepository;
using RENRITIA.Core.Models;

namespace RENRITIA.Repository
{
    /// <summary>
    /// DbProperty repository class to retrieve and update the data using the database
    /// </summary>
    public class DbPropertyRepository : Repository<DbProperty>, IDbPropertyRepository
    {
        /// <summary>
        /// Function that returns the DbProperty has one row in the table
        /// </summary>
        /// <returns>DbProperty</returns>
        public DbProperty GetDbProperty()
        {
            return DbContext.DbProperties.Find(1);
        }

        /// <summary>
        /// Function that updates the retrieved database property
        /// </summary>
        /// <param name="dbProperty"></param>
        /// <returns></returns>
        public async Task UpdateDbProperty(DbProperty dbProperty)
        {
            DbContext.Entry(dbProperty).State = EntityState.Modified;
            await SaveAsync();
        }
    }
}
