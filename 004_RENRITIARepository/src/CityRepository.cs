/*
 * Loads cities from the data context and, when a protocol is given, keeps only cities whose
 * country is among the countries the country repository returns for that protocol. GetServers
 * wraps each filtered city in a Server.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using RENRITIA.Core.Interfaces.IRepository;
using RENRITIA.Core.Models;

namespace RENRITIA.Repository
{
    public class CityRepository : Repository<City>, ICityRepository
    {
        private ICountryRepository CountryRepository { get; set; }


        public CityRepository(ICountryRepository countryRepository)
        {
            CountryRepository = countryRepository;
        }

        public async Task<List<City>> GetCities(string protocol = null)
        {
            List<Country> countries = await CountryRepository.GetCountries(protocol);

            Func<City, bool> filter = Filter(protocol, countries);
            // Because filter is a Func, it runs in memory only after ToListAsync has loaded every
            // city.
            return (await Context.Cities.ToListAsync()).Where(filter).ToList();
        }

        private Func<City, bool> Filter(string protocol, List<Country> countries)
        {
            // With no protocol, every city passes and the countries list goes unused.
            if (protocol is null)
                return (city) => true;

            // Cities with no CountryGuid, or whose CountryGuid matches no country ID in the list,
            // are dropped.
            return (city) => city.CountryGuid.HasValue && countries.Any(y => y.ID == city.CountryGuid);
        }

        public async Task<List<Server>> GetServers(string protocol = null)
        {
            var cities = await GetCities(protocol);
            return cities.Select(x => new Server(x)).ToList();
        }

        public async Task UpdateCities(List<City> cities)
        {
            foreach (var city in cities)
            {
                // Calls run one at a time, each awaited before the next.
                await CountryRepository.SetCountryId(city._PermittedIn);
            }
        }
    }
}
