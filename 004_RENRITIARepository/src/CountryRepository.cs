using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using RENRITIA.Core.Interfaces.IRepository;
using RENRITIA.Core.Models;

namespace RENRITIA.Repository
{
    /// <summary>
    /// CountryRepository class that inherits the Repository of Country and the 
    /// ICountryRepository
    /// </summary>
    public class CountryRepository : Repository<Country>, ICountryRepository
    {
        /// <summary>
        /// Async function to get the filtered countries by protocol
        /// </summary>
        /// <param name="protocol"></param>
        /// <returns>List of countries</returns>
        public async Task<List<Country>> GetCountries(string protocol = null)
        {
            var countries = DbContext.Countries.AsQueryable();

            // If there has a protocol variable fetch the user's accepted protocols
            if (protocol != null)
            {
                // Fetch the names of the accepted protocols by the user
                var userProtocols = await DbContext.Protocols
                    .Where(x => x.Name.Equals(protocol) && x.IsActive && x.Accepted).Select(x => x.Name).ToListAsync();

                // Filter the countries based on the accepted protocol
                countries = countries.Where(c => c.Servers.Any(x => userProtocols
                    .Any(y => y.Contains(x.Config))));
            }
            return await countries.ToListAsync();
        }

        public async Task<List<Server>> GetServers(string protocol = null)
        {
            // Fetch the list of country with the servers
            var countries = await GetCountries(protocol);
            var servers = new List<Server>();

            // Store the country details to individual servers
            // Just used to enrich the server details for display purposes
            foreach (var country in countries)
            {
                var countryServers = country.Servers.Select(x =>
                {
                    x.Country = new Country
                    {
                        TwoCharCode = country.TwoCharCode,
                        ThreeCharCode = country.ThreeCharCode,
                        Name = country.Name,
                        ImageFile = country.ImageFile
                    };
                    return x;
                });
                
                servers.AddRange(countryServers);
            }
            return servers;
        }

        public async Task UpdateCountries(List<Country> countries)
        {
            foreach (var country in countries)
            {
                // First check if the country already exists
                var dbCountry =
                    await EntityDbSet.FirstOrDefaultAsync(x => x.ThreeCharCode.Equals(country.ThreeCharCode));

                // If not yet exists add it
                if(dbCountry == null)
                {
                    EntityDbSet.Add(country);
                    await SaveAsync();
                }
                else // if it exists check the protocols if each available
                {
                    foreach (var server in country.Servers)
                    {
                        // Fetch the list of registered protocols
                        var protocols = await DbContext.Protocols.Where(x => x.IsActive).ToListAsync();

                        foreach (var protocol in protocols)
                        {
                            // Check if the server does not exist
                            var serverExists =
                                await DbContext.Servers.AnyAsync(x => 
                                    x.Config.Equals(server.Config) && x.CountryId == dbCountry.Id);
                            
                            // Add the servers if protocol does not exist
                            if (server.Config.Equals(protocol.Name) && serverExists == false)
                            {
                                server.CountryId = dbCountry.Id;
                                DbContext.Servers.Add(server);
                                await SaveAsync();
                            }

                        }
                    }
                }
            }
        }
    }
}
