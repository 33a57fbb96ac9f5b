/*
 * Maps snake_case JSON keys onto endpoint settings: access-token and inventory paths, plus primary
 * and secondary base URLs, all held as plain strings.
 */
namespace Atom.Core.Models.ApiModels
{
    public class ApiUrl
    {
        [Newtonsoft.Json.JsonProperty("api_accessToken")]
        public string ApiAccessToken { get; set; }

        [Newtonsoft.Json.JsonProperty("api_getInventory")]
        public string ApiGetInventory { get; set; }

        [Newtonsoft.Json.JsonProperty("base_url")]
        public string PrimaryBaseUrl { get; set; }

        [Newtonsoft.Json.JsonProperty("secondary_base_url")]
        public string SecondaryBaseUrl { get; set; }
    }
}
