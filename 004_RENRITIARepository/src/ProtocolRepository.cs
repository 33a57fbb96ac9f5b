/*
 * Builds and stores the Protocol rows for an inventory: one Protocol per stored DbProperty, each
 * holding a CountryProtocol for every country and a CityProtocol for every city. FillInventory and
 * UpdateInventory both call PrepareProtocols. It loads properties, countries, cities and the
 * stored protocol and mapping rows, then reuses stored ids and statuses, so a rebuild keeps
 * earlier choices. FillInventory inserts the whole set, optionally after deleting every Protocol
 * row. UpdateInventory adds or overwrites each protocol by id, and the two mapping methods add
 * missing country or city links to every stored protocol.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;
using RENRITIA.Core.Exceptions;
using RENRITIA.Core.Interfaces.IRepository;
using RENRITIA.Core.Models;

namespace RENRITIA.Repository
{
    public class ProtocolRepository : Repository<Protocol>, IProtocolRepository
    {
        private IDbPropertyRepository PropertyRepository { get; set; }

        private ICountryRepository CountryRepository { get; set; }
        private ICityRepository CityRepository { get; set; }

        public ProtocolRepository(IDbPropertyRepository propertyRepository, ICountryRepository countryRepository,
            ICityRepository cityRepository)
        {
            PropertyRepository = propertyRepository;
            CountryRepository = countryRepository;
            CityRepository = cityRepository;
        }

        public async Task<List<Protocol>> GetProtocols()
        {
            return await Db.Protocol.ToListAsync();
        }

        public async Task FillInventory(Inventory inventory, bool flushFirst = false)
        {
            // Task.Delay(0) returns an already completed task, so awaiting it does nothing when
            // flushFirst is false.
            await (flushFirst ? FlushDatabase() : Task.Delay(0));

            var protocols = PrepareProtocols(inventory);

            Db.Protocol.AddRange(protocols);
            await Db.SaveChangesAsync();
        }

        private static async Task FlushDatabase()
        {
            // Raw SQL removes every Protocol row directly in the database, outside the context's
            // change tracking.
            await Db.Database.ExecuteSqlCommandAsync("DELETE FROM Protocol");
        }

        public async Task UpdateInventory(Inventory inventory)
        {
            // Stored protocols are matched by inventory id, so an inventory with id 0 is rejected
            // before anything is built.
            if (inventory.Id == 0) throw new ZeroIdFoundException();

            var protocols = PrepareProtocols(inventory);

            await UpdateProtocols(protocols);
        }

        private List<Protocol> PrepareProtocols(Inventory inventory)
        {
            // These calls block until the async lookups finish, because this method is
            // synchronous; all six lists are read once and then searched in memory for every
            // property.
            var properties = PropertyRepository.GetDbProperties().GetAwaiter().GetResult();
            var countries = CountryRepository.GetCountries().GetAwaiter().GetResult();
            var cities = CityRepository.GetCities().GetAwaiter().GetResult();
            var countryProtocols = Db.Set<CountryProtocol>().ToList();
            var cityProtocols = Db.Set<CityProtocol>().ToList();
            var storedProtocols = Db.Protocol.ToList();

            var protocols = new List<Protocol>();

            // Each city is linked to its loaded Country object before any mapping refers to the
            // city; a city whose CountryId matches no loaded country keeps its current Country.
            FillCityCountryMappings(cities, countries);

            properties.ForEach(property =>
            {
                var protocol = new Protocol
                {
                    // The stored protocol of the same inventory and property keeps its id, so its row and mappings are found.
                    ProtocolId = storedProtocols.FirstOrDefault(x => x.Inventory?.Id == inventory.Id && x.DbProperty?.DbPropertyId == property.DbPropertyId)?.ProtocolId ?? 0,
                    Inventory = inventory,
                    DbProperty = property,
                    CountryProtocols = new List<CountryProtocol>(),
                    CityProtocols = new List<CityProtocol>()
                };

                // Both calls run after ProtocolId is set, because they look up stored statuses by
                // that id.
                FillProtocolCountryMappings(protocol, countries, countryProtocols);
                FillProtocolCityMappings(protocol, cities, cityProtocols);

                protocols.Add(protocol);
            });
            return protocols;
        }

        private void FillCityCountryMappings(List<City> cities, List<Country> countries)
        {
            cities.ForEach(city =>
            {
                var country = countries.FirstOrDefault(x => x.CountryId == city.CountryId);
                if (country is null)
                    return;

                city.Country = country;
            });
        }

        private void FillProtocolCountryMappings(Protocol protocol, List<Country> countries,
            List<CountryProtocol> countryProtocols)
        {
            countries.ForEach(country =>
            {
                // A stored mapping for this protocol and country supplies the status, and
                // otherwise the country's plan flag is the default. For example, if protocol 7
                // already has a row for country 3, that row's Status is copied, while a country
                // with no row for protocol 7 gets AvailableInCountryPlan.
                var countryProtocol =
                    countryProtocols.FirstOrDefault(x =>
                        x.Protocol.ProtocolId == protocol.ProtocolId && x.CountryId == country.CountryId);
                protocol.CountryProtocols.Add(new CountryProtocol
                {
                    Protocol = protocol,
                    Country = country,
                    Status = countryProtocol?.Status ?? country.AvailableInCountryPlan
                });
            });
        }

        private void FillProtocolCityMappings(Protocol protocol, List<City> cities,
            List<CityProtocol> cityProtocols)
        {
            cities.ForEach(city =>
            {
                // Uses the same lookup as the country mappings, keyed by CityId and defaulting to
                // AvailableInCityPlan.
                var cityProtocol =
                    cityProtocols.FirstOrDefault(x =>
                        x.Protocol.ProtocolId == protocol.ProtocolId && x.CityId == city.CityId);
                protocol.CityProtocols.Add(new CityProtocol
                {
                    Protocol = protocol,
                    City = city,
                    Status = cityProtocol?.Status ?? city.AvailableInCityPlan
                });
            });
        }

        public async Task UpdateProtocolCountryMapping(List<CountryProtocol> countryProtocols)
        {
            var protocols = await Db.Protocol.ToListAsync();

            // For each input entry, only its CountryId is read. Every stored protocol without that
            // country gets a new CountryProtocol whose id is 0, so it becomes a new row, and
            // existing links are left untouched.
            foreach (var countryProtocol in countryProtocols)
            {
                var country = await Db.Country.FindAsync(countryProtocol.CountryId);
                foreach (var protocol in protocols)
                {
                    if (protocol.CountryProtocols.All(x => x.CountryId != countryProtocol.CountryId))
                    {
                        protocol.CountryProtocols.Add(new CountryProtocol
                        {
                            Country = country,
                            CountryProtocolId = 0
                        });
                    }
                }

                // The changes are saved once per input entry, after every protocol has been
                // checked.
                Db.Country.AddOrUpdate(country);
                await Db.SaveChangesAsync();
            }
        }

        public async Task UpdateProtocolCityMapping(List<CityProtocol> cityProtocols)
        {
            var protocols = await Db.Protocol.ToListAsync();

            // Follows the same steps as the country version, keyed by CityId.
            foreach (var cityProtocol in cityProtocols)
            {
                var city = await Db.City.FindAsync(cityProtocol.CityId);
                foreach (var protocol in protocols)
                {
                    if (protocol.CityProtocols.All(x => x.CityId != cityProtocol.CityId))
                    {
                        protocol.CityProtocols.Add(new CityProtocol
                        {
                            City = city,
                            CityProtocolId = 0
                        });
                    }
                }

                Db.City.AddOrUpdate(city);
                await Db.SaveChangesAsync();
            }
        }

        private async Task UpdateProtocols(List<Protocol> protocols)
        {
            foreach (var protocol in protocols)
            {
                // A ProtocolId of 0 from PrepareProtocols finds nothing, so the protocol is added
                // together with its new mappings. For a found row, SetValues copies only scalar
                // property values onto the tracked entity.
                var storedProtocol = await Db.Protocol.FindAsync(protocol.ProtocolId);
                if (storedProtocol is null)
                    Db.Protocol.Add(protocol);
                else
                    Db.Entry(storedProtocol).CurrentValues.SetValues(protocol);

                // Changes are saved after each protocol rather than once at the end.
                await Db.SaveChangesAsync();
            }
        }
    }
}
