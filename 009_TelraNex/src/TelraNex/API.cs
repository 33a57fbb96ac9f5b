/*
 * Wraps a JSON HTTP API for the VPN client. Public helpers build a dictionary payload and call
 * GetAsync or PostAsync, which route through SendAsync to add headers, send on one shared
 * HttpClient and parse the reply into a JObject. An "error" object in the reply becomes a
 * TelraNexApiException. One error code triggers a single token refresh and retry, and a set of
 * other codes also unlinks the account on the UI thread. Access and refresh tokens are mirrored to
 * the App's ConfigManager under "Tokens", reloaded before each request and saved whenever they
 * change.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows;


namespace TelraNex
{
	public class TelraNexApi
	{
		internal const string BaseUrl = "https://api.vpnservice.example/v2/client/";

		private const string TokenSection = "Tokens";
		private const string AccessTokenKey = "AccessToken";
		private const string RefreshTokenKey = "RefreshToken";
		/// <summary>
		/// Error code that makes SendAsync try RefreshAccessTokenAsync once and replay the request
		/// instead of failing straight away.
		/// </summary>
		private const int RefreshTokenErrorCode = 1030;

		/// <summary>
		/// Error codes that queue ForceLogout before the exception is thrown; the refresh code is
		/// handled separately and is not in this set.
		/// </summary>
		private static readonly HashSet<int> ForceLogoutCodes = new HashSet<int>
		{
			1000,
			1001,
			1010,
			1020,
			1040
		};

		/// <summary>
		/// Keys whose values are replaced by *** when a POST body is written to the debug log.
		/// </summary>
		private static readonly HashSet<string> SensitiveKeys = new HashSet<string>
		{
			"password",
			"refresh_token",
			"sso_code",
			"pow_proof"
		};

		/// <summary>
		/// Static, so every TelraNexApi instance shares one client and its connection pool; its
		/// timeout is set once in the static constructor.
		/// </summary>
		private static readonly HttpClient httpClient = new HttpClient();

		public string AccessToken { get; private set; }
		public string RefreshToken { get; private set; }
		public event Action<string, string> TokensRefreshed;

		/// <summary>
		/// Runs once before first use: forces TLS 1.2 for ServicePointManager connections, skips
		/// the Expect: 100-continue handshake, allows 20 connections per endpoint and caps each
		/// request at 30 seconds.
		/// </summary>
		static TelraNexApi()
		{
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			ServicePointManager.Expect100Continue = false;
			ServicePointManager.DefaultConnectionLimit = 20;
			httpClient.Timeout = TimeSpan.FromSeconds(30);
		}

		/// <summary>
		/// Tokens passed in win and are written to config; when both are null or blank the instance
		/// starts from whatever the config holds.
		/// </summary>
		public TelraNexApi(
			string accessToken = null,
			string refreshToken = null
		)
		{
			if (!string.IsNullOrWhiteSpace(accessToken) ||
				!string.IsNullOrWhiteSpace(refreshToken))
			{
				SetTokens(accessToken, refreshToken);
				return;
			}

			LoadTokensFromConfig();
		}
		/// <summary>
		/// A blank refreshToken keeps the current RefreshToken while the access token is replaced
		/// even by null, e.g. SetTokens("a", null) leaves RefreshToken unchanged; both are then
		/// written to config.
		/// </summary>
		public void SetTokens(string accessToken, string refreshToken)
		{
			AccessToken = accessToken;

			if (!string.IsNullOrWhiteSpace(refreshToken))
				RefreshToken = refreshToken;

			SaveTokensToConfig();
		}

		/// <summary>
		/// SaveTokensToConfig stores the nulled tokens as empty strings.
		/// </summary>
		public void ClearTokens()
		{
			AccessToken = null;
			RefreshToken = null;
			SaveTokensToConfig();
		}
		/// <summary>
		/// Returns null when the running Application is not an App, which turns token loading and
		/// saving into no-ops.
		/// </summary>
		private ConfigManager GetConfigManager()
		{
			if (!(Application.Current is App app))
				return null;

			return app.ConfigManager;
		}
		/// <summary>
		/// Overwrites the in-memory tokens with the stored ones; a read error leaves both null
		/// rather than half-loaded.
		/// </summary>
		private void LoadTokensFromConfig()
		{
			try
			{
				var config = GetConfigManager();
				if (config == null)
					return;

				AccessToken = config.GetValue(TokenSection, AccessTokenKey);
				RefreshToken = config.GetValue(TokenSection, RefreshTokenKey);
			}
			catch (Exception ex)
			{
				VPNManager.debug("[API] Failed to load tokens from config: " + ex.Message);
				AccessToken = null;
				RefreshToken = null;
			}
		}

		private void SaveTokensToConfig()
		{
			try
			{
				var config = GetConfigManager();
				if (config == null)
					return;

				// Null tokens are stored as empty strings; failures are only logged, so memory and
				// config can differ afterwards.
				config.SetValue(TokenSection, AccessTokenKey, AccessToken ?? "");
				config.SetValue(TokenSection, RefreshTokenKey, RefreshToken ?? "");
			}
			catch (Exception ex)
			{
				VPNManager.debug("[API] Failed to save tokens to config: " + ex.Message);
			}
		}


		// ===== Public methods =====

		public async Task<JObject> GetAsync(
			string endpoint,
			Dictionary<string, object> data = null
		)
		{
			return await SendAsync(HttpMethod.Get, endpoint, data, true);
		}

		public async Task<JObject> PostAsync(
			string endpoint,
			Dictionary<string, object> data = null
		)
		{
			return await SendAsync(HttpMethod.Post, endpoint, data, true);
		}

		// ===== Core request handler =====

		private async Task<JObject> SendAsync(
			HttpMethod method,
			string endpoint,
			Dictionary<string, object> data,
			bool retryOnRefresh
		)
		{
			try
			{
				// GET data goes into the query string; POST data goes into the JSON body instead.
				var url = BuildUrl(
					endpoint,
					method == HttpMethod.Get ? data : null
				);

				VPNManager.debug($"[API] {method.Method} {url}");

				using (var request = new HttpRequestMessage(method, url))
				{
					AddHeaders(request);

					if (method == HttpMethod.Post)
					{
						// A null data dictionary is sent as an empty JSON object {}.
						request.Content = BuildJsonContent(data);

						if (data != null)
							VPNManager.debug(
								"[API] POST data: " +
								string.Join(", ",
									data.Select(x =>
										$"{x.Key}={(SensitiveKeys.Contains(x.Key) ? "***" : x.Value)}"
									)
								)
							);
					}

					using (var response =
						await httpClient.SendAsync(request))
					{
						// The body is read whatever the HTTP status; success or failure is decided
						// only by the JSON "error" field.
						var raw =
							await response.Content.ReadAsStringAsync();

						VPNManager.debug(
							$"[API] HTTP {(int)response.StatusCode}"
						);

						VPNManager.debug(
							$"[API] Response length: {raw?.Length ?? 0}"
						);

						JObject json;

						try
						{
							// A body that is not a JSON object (empty, HTML, an array) becomes an
							// api_error_invalid_json exception with code 0.
							json = JObject.Parse(raw);
						}
						catch
						{
							VPNManager.debug(
								"[API] Invalid JSON response"
							);

							throw new TelraNexApiException(
								new TelraNexApiError
								{
									flag = "api_error_invalid_json",
									code = 0,
									message = "Invalid API response"
								}
							);
						}

						// ===== API ERROR =====

						if (json["error"] != null &&
							json["error"].Type != JTokenType.Null)
						{
							// An absent or JSON-null "error" means success; otherwise its flag,
							// code and message map onto TelraNexApiError.
							var apiError =
								json["error"].ToObject<TelraNexApiError>();

							VPNManager.debug(
								$"[API] Error {apiError.code}: " +
								$"{apiError.flag} - {apiError.message}"
							);

							// Refresh flow

							if (apiError.code == RefreshTokenErrorCode &&
								retryOnRefresh)
							{
								VPNManager.debug(
									"[API] Refresh token required, attempting refresh."
								);

								// The refresh goes through SendAsync with retryOnRefresh false, so
								// a refresh that itself returns 1030 fails instead of recursing.
								var refreshed =
									await RefreshAccessTokenAsync();

								if (refreshed)
								{
									VPNManager.debug(
										"[API] Token refreshed, retrying original request."
									);

									// The replay passes false, so each call refreshes at most
									// once; a second 1030 on the retried request is thrown as an
									// ordinary error.
									return await SendAsync(
										method,
										endpoint,
										data,
										false
									);
								}

								VPNManager.debug(
									"[API] Token refresh failed, forcing logout."
								);

								// When refresh fails, the account is unlinked and the original
								// 1030 error still reaches the caller.
								ForceLogout();

								throw new TelraNexApiException(apiError);
							}

							if (ForceLogoutCodes.Contains(apiError.code))
							{
								VPNManager.debug(
									"[API] Force logout error code received."
								);

								ForceLogout();
							}

							// Thrown for every API error, including force-logout codes, so callers
							// still see the error after logout is queued.
							throw new TelraNexApiException(apiError);
						}

						return json;
					}
				}
			}
			catch (TelraNexApiException)
			{
				// Rethrown untouched so API errors raised above are not rewrapped by the general
				// handler below.
				throw;
			}
			catch (Exception ex)
			{
				VPNManager.debug(
					"[API] Exception: " + ex.Message
				);

				Exception inner = ex.InnerException;

				while (inner != null)
				{
					VPNManager.debug(
						"[API] Inner Exception: " +
						inner.Message
					);

					inner = inner.InnerException;
				}

				// Network errors, timeouts and other non-API exceptions reach the caller as
				// api_error_500 with code 0; the detail only goes to the debug log.
				throw new TelraNexApiException(
					new TelraNexApiError
					{
						flag = "api_error_500",
						code = 0,
						message = "API Error"
					}
				);
			}
		}

		// ===== JSON Content =====

		private static HttpContent BuildJsonContent(
			Dictionary<string, object> data
		)
		{
			return new StringContent(
				JsonConvert.SerializeObject(
					data ?? new Dictionary<string, object>()
				),
				Encoding.UTF8,
				"application/json"
			);
		}

		// ===== Headers =====

		private void AddHeaders(
			HttpRequestMessage request
		)
		{
			// Reloads tokens from config before every request, so a token saved by another
			// instance or by a refresh is used here.
			LoadTokensFromConfig();

			request.Headers.Accept.ParseAdd(
				"application/json"
			);

			request.Headers.TryAddWithoutValidation(
				"Cache",
				"no-cache"
			);

			request.Headers.TryAddWithoutValidation(
				"User-Agent",
				App.GetUserAgent()
			);

			request.Headers.TryAddWithoutValidation(
				"X-App-Version",
				App.GetCurrentVersion()
			);

			// Without an access token the request is still sent, just without an Authorization
			// header.
			if (!string.IsNullOrWhiteSpace(AccessToken))
			{
				request.Headers.Authorization =
					new AuthenticationHeaderValue(
						"Bearer",
						AccessToken
					);
			}
		}

		// ===== Refresh =====

		private async Task<bool> RefreshAccessTokenAsync()
		{
			// Reads the latest refresh token from config; if none is stored, it reports false
			// without calling the server.
			LoadTokensFromConfig();

			if (string.IsNullOrWhiteSpace(RefreshToken))
				return false;

			try
			{
				var payload = new Dictionary<string, object>
				{
					["refresh_token"] = RefreshToken
				};

				var result = await SendAsync(
					HttpMethod.Post,
					"auth/token/refresh",
					payload,
					false
				);

				// Expects body.access_token and optionally body.refresh_token; a missing body or
				// blank access token counts as failure.
				var body = result["body"] as JObject;

				if (body == null)
					return false;

				var accessToken =
					body.Value<string>("access_token");

				var refreshToken =
					body.Value<string>("refresh_token");

				if (string.IsNullOrWhiteSpace(accessToken))
					return false;

				SetTokens(
					accessToken,
					refreshToken
				);

				// Raised after SetTokens, so listeners get the stored pair, which keeps the old
				// refresh token when the server sent none.
				TokensRefreshed?.Invoke(
					AccessToken,
					RefreshToken
				);

				return true;
			}
			catch (Exception ex)
			{
				VPNManager.debug(
					"[API] Refresh access token failed: "
					+ ex.Message
				);

				return false;
			}
		}

		// ===== Windows version =====

		public async Task<JObject> GetWindowsVersionAsync()
		{
			var result =
				await GetAsync(
					"version/windows"
				);

			return
				result["body"] as JObject
				?? new JObject();
		}

		// ===== Utility =====

		private static string BuildUrl(
			string endpoint,
			Dictionary<string, object> data
		)
		{
			// Example: endpoint "/geo/current" with {platform: "windows"} gives BaseUrl +
			// "geo/current?platform=windows"; keys and values are percent-escaped and a null value
			// yields "key=".
			var url =
				BaseUrl +
				endpoint.TrimStart('/');

			if (data == null || data.Count == 0)
				return url;

			var query = string.Join(
				"&",
				data.Select(item =>
					Uri.EscapeDataString(
						item.Key
					)
					+ "="
					+
					Uri.EscapeDataString(
						item.Value == null
							? ""
							: item.Value.ToString()
					)
				)
			);

			return url + "?" + query;
		}

		private void ForceLogout()
		{
			// Queued with BeginInvoke, so the caller goes on to throw without waiting for
			// UnlinkAccount on the UI thread.
			Application.Current.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					((App)Application.Current).UnlinkAccount();
				})
			);
		}
		public static string Msg(
			TelraNexApiError error
		)
		{
			// Falls back from message to flag to "API Error"; e.g. {flag: "x", message: ""} gives
			// "x".
			if (error == null)
				return "API Error";

			if (!string.IsNullOrWhiteSpace(error.message))
				return error.message;

			if (!string.IsNullOrWhiteSpace(error.flag))
				return error.flag;

			return "API Error";
		}
		// ===============================================
		// API FUNCTIONS
		// ===============================================
		public async Task<JObject> LogBandwidthUsageAsync(
			long bytesTotal
		)
		{
			var data =
				new Dictionary<string, object>
				{
					["bytes_total"] = bytesTotal
				};

			return await PostAsync(
				"bandwidth/log",
				data
			);
		}
		public async Task<JObject> QuickConnectAsync(
			string deviceId
		)
		{
			var data =
				new Dictionary<string, object>
				{
					["device_id"] = deviceId
				};

			return await PostAsync(
				"vpn/connect/fastest",
				data
			);
		}

		public async Task<JObject> ConnectLocationAsync(
			string deviceId,
			int locationId,
			string protocol
		)
		{
			var data =
				new Dictionary<string, object>
				{
					["device_id"] = deviceId,
					["location_id"] = locationId,
					["protocol"] = protocol
				};

			return await PostAsync(
				"vpn/connect/location",
				data
			);
		}

		public async Task<JObject> ToggleFavouriteCityAsync(
			int locationId
		)
		{
			var data =
				new Dictionary<string, object>
				{
					["server_id"] = locationId,
					["type"] = "city"
				};

			return await PostAsync(
				"vpn/fave/toggle",
				data
			);
		}
		public async Task<JObject> GetActivePromoAsync()
		{
			return await GetAsync(
				"promo/active"
			);
		}

		public async Task<JObject> GetCitiesAsync()
		{
			return await GetAsync(
				"vpn/servers/cities",
					new Dictionary<string, object>
					{
						["platform"] = "windows"
					}
			);
		}
		public async Task<JObject> GetVpnCredentialsAsync()
		{
			var result = await GetAsync(
				"vpn/credentials"
			);

			var body =
				result["body"] as JObject
				?? new JObject();

			// The password arrives encrypted and is decrypted here; if decryption fails, the
			// result carries an empty password instead of an exception.
			var password = body.Value<string>("password");
			var decryptedPassword = "";

			if (!string.IsNullOrWhiteSpace(password))
			{
				try
				{
					decryptedPassword =
						Atom.SDK.Core.Helpers.CryptoHelper.Decrypt(password);
				}
				catch (Exception ex)
				{
					VPNManager.debug("[API] Failed to decrypt VPN password: " + ex.Message);
				}
			}

			return new JObject
			{
				["username"] = body.Value<string>("username") ?? "",
				["password"] = decryptedPassword
			};
		}

		public async Task<bool> RefreshSessionAsync()
		{
			return await RefreshAccessTokenAsync();
		}

		public async Task<JObject> GetAuthDataAsync()
		{
			var result = await GetAsync("auth/data");

			return result["body"] as JObject
				?? new JObject();
		}
		public async Task<JObject> LogoutAsync()
		{
			// Sends the refresh token currently in config, or an empty string if none; the local
			// tokens are left as they are.
			LoadTokensFromConfig();

			var data =
				new Dictionary<string, object>
				{
					["refresh_token"] = RefreshToken ?? ""
				};

			return await PostAsync(
				"auth/logout",
				data
			);
		}
		public async Task<JObject> LoginAsync(
			string email,
			string password,
			string powProof
		)
		{
			var data = new Dictionary<string, object>
			{
				["email"] = email ?? "",
				["password"] = password ?? "",
				["pow_proof"] = powProof ?? ""
			};

			var result = await PostAsync(
				"auth/login",
				data
			);

			var body =
				result["body"] as JObject
				?? new JObject();

			// Tokens may sit under body.token or directly in body; they are stored only when an
			// access token is present, and the body is returned either way.
			var token =
				body["token"] as JObject
				?? body;

			var accessToken =
				token.Value<string>(
					"access_token"
				);

			var refreshToken =
				token.Value<string>(
					"refresh_token"
				);

			if (!string.IsNullOrWhiteSpace(accessToken))
			{
				SetTokens(
					accessToken,
					refreshToken
				);
			}

			return body;
		}
		public async Task<JObject> GoogleLoginAsync(
			string ssoCode,
			string redirectUri
		)
		{
			var data = new Dictionary<string, object>
			{
				["sso_code"] = ssoCode ?? "",
				["redirect_uri"] =
					redirectUri ?? ""
			};

			var result =
				await PostAsync(
					"auth/google/login",
					data
				);

			var body =
				result["body"] as JObject
				?? new JObject();

			// Same token handling as LoginAsync: nested under token or flat in body, stored only
			// with a non-blank access token.
			var token =
				body["token"] as JObject
				?? body;

			var accessToken =
				token.Value<string>(
					"access_token"
				);

			var refreshToken =
				token.Value<string>(
					"refresh_token"
				);

			if (!string.IsNullOrWhiteSpace(accessToken))
			{
				SetTokens(
					accessToken,
					refreshToken
				);
			}

			return body;
		}
		public async Task<JObject> GetCurrentGeoAsync()
		{
			var result = await GetAsync(
				"geo/current"
			);

			return result["body"] as JObject
				?? new JObject();
		}
	}
	public class TelraNexApiError
	{
		public string flag { get; set; }
		public int code { get; set; }
		public string message { get; set; }
	}
	public class TelraNexApiException : Exception
	{
		public TelraNexApiError ApiError { get; private set; }

		/// <summary>
		/// Message is the error's message text, or "API Error" when no error object is given.
		/// </summary>
		public TelraNexApiException(TelraNexApiError apiError)
			: base(apiError == null
				? "API Error"
				: apiError.message
			)
		{
			ApiError = apiError;
		}
	}
}
