/*
 * Runs the two sign-in flows started from the web UI: email and password, and Google sign-in
 * through a browser. Each calls TelraNexApi, which stores any returned tokens, then checks that
 * both tokens are set. It reports the result to the page through $login JavaScript callbacks and,
 * after a short pause, hands the tokens to App.LoginSuccess on the dispatcher thread. API errors
 * show the server's text via TelraNexApi.Msg, while other exceptions are logged with their inner
 * chain and shown as a generic message.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace TelraNex
{
	public static class LoginManager
	{
		public static async Task HandleLoginAsync(Dictionary<string, object> data)
		{
			try
			{
				// A missing dictionary or key counts as an empty string; only the email is
				// trimmed, so the password is sent as typed.
				string email = data == null || !data.ContainsKey("email")
					? ""
					: Convert.ToString(data["email"]) ?? "";

				string password = data == null || !data.ContainsKey("password")
					? ""
					: Convert.ToString(data["password"]) ?? "";

				email = email.Trim();

				if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
				{
					SendError("Please enter your email and password.");
					return;
				}

				var api = new TelraNexApi();
				// Computes the pow_proof value that LoginAsync sends with the credentials.
				var powProof = await Pow.MakeProofAsync("login", "desktop", "", 8, 20000);

				await api.LoginAsync(email, password, powProof);

				// LoginAsync does not throw when the body lacks tokens, so success is judged by
				// both token properties being set afterwards.
				if (string.IsNullOrWhiteSpace(api.AccessToken) || string.IsNullOrWhiteSpace(api.RefreshToken))
				{
					SendError("Login failed. Please try again.");
					return;
				}

				SendSuccess();
				// The page gets its success callback 750 ms before the App switches to the
				// signed-in state.
				await Task.Delay(750);

				Application.Current.Dispatcher.Invoke(() =>
				{
					if (!(Application.Current is App app))
					{
						SendError("Application error.");
						return;
					}

					app.LoginSuccess(api.AccessToken, api.RefreshToken);
				});
			}
			catch (TelraNexApiException ex)
			{
				SendError(TelraNexApi.Msg(ex.ApiError));
			}
			catch (Exception ex)
			{
				VPNManager.debug("Login failed: " + ex.Message);

				var inner = ex.InnerException;
				while (inner != null)
				{
					VPNManager.debug("Login inner exception: " + inner.Message);
					inner = inner.InnerException;
				}

				SendError("Login failed. Please try again.");
			}
		}

		private static void SendSuccess()
		{
			ExecuteJs("$login.success();");
		}

		private static void SendError(string message)
		{
			// Serializing yields a quoted, escaped JavaScript string, e.g. Say "hi" becomes "Say
			// \"hi\"", so it fits as the call's argument.
			var json = JsonConvert.SerializeObject(
				message ?? "Login failed. Please try again."
			);

			ExecuteJs("$login.error(" + json + ");");
		}

		private static void ExecuteJs(string script)
		{
			// Callback failures are only logged and never reach the login flow.
			try
			{
				UiBridge.Instance.ExecuteJavaScript(script);
			}
			catch (Exception ex)
			{
				VPNManager.debug("Login JS callback failed: " + ex.Message);
			}
		}
		public static async Task HandleGoogleAuthAsync()
		{
			CancellationTokenSource cts = null;
			try
			{
				var googleAuth = new GoogleAuthManager();
				cts = new CancellationTokenSource(TimeSpan.FromMinutes(5));

				// The wait starts before the browser opens, and the token source cancels it after
				// five minutes; a blank code is reported as failure or timeout.
				var waitTask = googleAuth.WaitForAuthCodeAsync(cts.Token);

				googleAuth.OpenBrowser();

				var ssoCode = await waitTask;
				
				if (string.IsNullOrWhiteSpace(ssoCode))
				{
					SendGoogleError("Google login failed or timed out.");
					return;
				}

				BringAppToFront();

				var api = new TelraNexApi();

				await api.GoogleLoginAsync(
					ssoCode,
					googleAuth.GoogleBackendRedirectUri
				);

				if (string.IsNullOrWhiteSpace(api.AccessToken) ||
					string.IsNullOrWhiteSpace(api.RefreshToken))
				{
					SendGoogleError("Google login failed. Please try again.");
					return;
				}

				SendGoogleSuccess();
				await Task.Delay(600);

				Application.Current.Dispatcher.Invoke(() =>
				{
					if (!(Application.Current is App app))
					{
						SendGoogleError("Application error.");
						return;
					}

					app.LoginSuccess(api.AccessToken, api.RefreshToken);
				});
			}
			catch (TelraNexApiException ex)
			{
				SendGoogleError(
					TelraNexApi.Msg(ex.ApiError)
				);
			}
			catch (Exception ex)
			{
				VPNManager.debug(
					"Google login failed: "
					+ ex.Message
				);

				var inner = ex.InnerException;
				while (inner != null)
				{
					VPNManager.debug(
						"Google login inner exception: "
						+ inner.Message
					);

					inner = inner.InnerException;
				}

				SendGoogleError(
					"Google login failed. Please try again."
				);
			}
			finally
			{
				// Disposed on every path, including the early returns.
				cts?.Dispose();
			}
		}
		private static void BringAppToFront()
		{
			try
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					if (Application.Current.MainWindow == null)
						return;

					Window win =
						Application.Current.MainWindow;

					win.WindowState =
						WindowState.Normal;

					win.Activate();

					// Setting Topmost on and then off raises the window above others without
					// leaving it pinned on top.
					win.Topmost = true;
					win.Topmost = false;

					win.Focus();

				});
			}
			catch (Exception ex)
			{
				VPNManager.debug(
					"Bring app to front failed: "
					+ ex.Message
				);
			}
		}

		private static void SendGoogleSuccess()
		{
			ExecuteJs(
				"$login.googleSuccess();"
			);
		}

		private static void SendGoogleError(
			string message
		)
		{
			var json =
				JsonConvert.SerializeObject(
					message
					?? "Google login failed. Please try again."
				);

			ExecuteJs(
				"$login.googleError(" +
				json +
				");"
			);
		}
	}
}
