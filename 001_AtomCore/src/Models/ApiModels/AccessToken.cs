/*
 * Token response read through Newtonsoft.Json from camelCase keys; GeneratedAt has no JsonProperty
 * attribute, so it binds by its own property name.
 */
using Newtonsoft.Json;
using System;

namespace Atom.Core.Models.ApiModels
{
  internal class AccessToken
  {
    [JsonProperty("accessToken")]
    public string Token { get; set; }

    [JsonProperty("refreshToken")]
    public string RefreshToken { get; set; }

    [JsonProperty("expiry")]
    public int Expiry { get; set; }

    [JsonProperty("resellerId")]
    public int ResellerId { get; set; }

    public DateTime GeneratedAt { get; set; }
  }
}
