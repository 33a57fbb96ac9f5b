/*
 * Status header of an API envelope; the internal code still binds because its JsonProperty
 * attribute opts it in.
 */
namespace Atom.Core.Models.ApiModels
{
    public class Header
    {
        [Newtonsoft.Json.JsonProperty("response_code")]
        public int ResponseCode { get; set; }

        [Newtonsoft.Json.JsonProperty("message")]
        public string Message { get; set; }

        [Newtonsoft.Json.JsonProperty("code")]
        internal int code { get; set; }
    }

}
