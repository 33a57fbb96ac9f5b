/*
 * Builds a proof of work for the login, register and password-reset scopes. It fetches a challenge
 * from pow/new, then on a thread-pool thread searches for a nonce whose SHA-256 over the challenge
 * bytes plus the nonce has at least difficultyBits leading zero bits. The nonce, the hash and the
 * challenge fields are packed into a JSON proof, and its compact JSON is base64url-encoded into
 * pow_proof. MakeProofAsync returns just that string, while SolveAndMakePayloadAsync returns the
 * whole payload with timing stats. Other scopes get an empty proof without any request, and a
 * missing challenge or an expired deadline throws.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace TelraNex
{
    /// <summary>
    /// Requests a challenge from pow/new (with scope and app), solves it locally,
    /// and returns { pow_proof, proof, verify: null, stats }.
    /// </summary>
    public static class Pow
    {
        // Scopes that require a PoW proof; any other scope gets an empty proof.
        private static readonly HashSet<string> PowScopes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "login",
            "register",
            "password-reset"
        };

        /// <summary>
        /// Returns only pow_proof, which is "" for scopes that need no proof; errors from fetching
        /// or solving propagate to the caller.
        /// </summary>
        public static async Task<string> MakeProofAsync(
            string scope = "login",
            string app = "windows",
            string clientId = "",
            int nonceLen = 8,
            int maxMillis = 20000)
        {
            var payload = await SolveAndMakePayloadAsync(scope, app, clientId, nonceLen, maxMillis);
            return payload.Value<string>("pow_proof") ?? "";
        }

        public static async Task<JObject> SolveAndMakePayloadAsync(
            string scope = "login",
            string app = "windows",
            string clientId = "",
            int nonceLen = 8,
            int maxMillis = 20000)
        {
            // Scopes without PoW: send an empty proof and skip the solve entirely.
            if (!PowScopes.Contains(scope))
            {
                // Same keys as a solved payload, with a null proof and zeroed stats.
                return new JObject
                {
                    ["pow_proof"] = "",
                    ["proof"]     = null,
                    ["verify"]    = null,
                    ["stats"]     = new JObject { ["tries"] = 0, ["seconds"] = 0, ["hashes_per_sec"] = 0 }
                };
            }

            var challenge = await GetChallengeAsync(scope, app);
            // Hashing is CPU-bound, so it runs under Task.Run rather than on the caller's thread.
            return await Task.Run(() =>
            {
                var sw = Stopwatch.StartNew();
                PowSolveResult solved = SolvePowFast(challenge, nonceLen, maxMillis);
                sw.Stop();
                // A 1 ms floor keeps the rate division finite, e.g. 4096 tries timed at 0 s count
                // as 0.001 s and report 4,096,000 hashes per second.
                double seconds = Math.Max(0.001, sw.Elapsed.TotalSeconds);

                // exp and token are copied as raw tokens and become explicit JSON nulls when
                // absent; scope prefers the value echoed by the server over the requested one.
                var proof = new JObject
                {
                    ["challenge"]      = challenge.Value<string>("challenge") ?? "",
                    ["nonce"]          = solved.NonceB64u,
                    ["hash"]           = solved.HashHex,
                    ["difficultyBits"] = challenge.Value<int?>("difficultyBits") ?? 0,
                    ["exp"]            = (JToken)challenge["exp"] ?? JValue.CreateNull(),
                    ["token"]          = (JToken)challenge["token"] ?? JValue.CreateNull(),
                    ["scope"]          = challenge.Value<string>("scope") ?? scope,
                    ["client_id"]      = clientId ?? "",
                    ["ver"]            = 1
                };

                string proofJson   = proof.ToString(Newtonsoft.Json.Formatting.None);
                string powProofB64u = Base64UrlEncode(Encoding.UTF8.GetBytes(proofJson));

                return new JObject
                {
                    ["pow_proof"] = powProofB64u,
                    ["proof"]     = proof,
                    ["verify"]    = null,
                    ["stats"]     = new JObject
                    {
                        ["tries"]           = solved.Tries,
                        ["seconds"]         = seconds,
                        ["hashes_per_sec"]  = (long)Math.Round(solved.Tries / seconds)
                    }
                };
            });
        }

        private static async Task<JObject> GetChallengeAsync(string scope, string app)
        {
            var api      = new TelraNexApi(null, null);
            // The response body must be an object with a non-blank challenge; otherwise the call
            // fails with pow_new_missing_challenge.
            var resp     = await api.GetAsync("pow/new", new Dictionary<string, object> { ["scope"] = scope, ["app"] = app });
            var challenge = resp["body"] as JObject;
            if (challenge == null || string.IsNullOrWhiteSpace(challenge.Value<string>("challenge")))
                throw new Exception("pow_new_missing_challenge");
            return challenge;
        }

        private class PowSolveResult
        {
            public string NonceB64u { get; set; }
            public string HashHex { get; set; }
            public long Tries { get; set; }
        }

        private static PowSolveResult SolvePowFast(JObject challenge, int nonceLen, int maxMillis)
        {
            byte[] msgBytes = Base64UrlDecode(challenge.Value<string>("challenge") ?? "");
            // Nonce length is clamped to 8..24 bytes, e.g. 4 becomes 8 and 32 becomes 24.
            int nonceBytesLen = Math.Max(8, Math.Min(24, nonceLen));
            // Example: a 32-byte challenge with an 8-byte nonce gives 40 bytes and is accepted,
            // while a 40-byte challenge with a 16-byte nonce gives 56 and throws.
            int messageLength = msgBytes.Length + nonceBytesLen;

            // Keep the input within a single SHA-256 block.
            if (messageLength >= 56)
                throw new Exception("pow_message_too_long");

            // A missing difficultyBits means 0, which every hash meets, so the first try succeeds.
            int bits = challenge.Value<int?>("difficultyBits") ?? 0;

            // Full input buffer: message then nonce (whose last 4 bytes are the counter)
            byte[] input = new byte[messageLength];
            Buffer.BlockCopy(msgBytes, 0, input, 0, msgBytes.Length);
            int nonceOffset = msgBytes.Length;

            // The nonce is random except for its last 4 bytes, which are zeroed and then act as a
            // big-endian counter starting at 0.
            byte[] nonce = new byte[nonceBytesLen];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(nonce);

            WriteUInt32BE(nonce, nonceBytesLen - 4, 0);
            Buffer.BlockCopy(nonce, 0, input, nonceOffset, nonceBytesLen);

            var sw             = Stopwatch.StartNew();
            double serverStart = 0;

            // server_time arrives in seconds and is scaled to milliseconds; 0 or absent means the
            // local clock is used.
            if (challenge["server_time"] != null && challenge["server_time"].Type != JTokenType.Null)
                serverStart = challenge.Value<double>("server_time") * 1000;

            // With a server time, "now" is the server start plus locally measured elapsed time, so
            // the deadline derived from the server's exp is judged on the server's timeline rather
            // than the local wall clock.
            Func<double> clientNow = () => serverStart > 0 ? serverStart + sw.Elapsed.TotalMilliseconds : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            double deadline;
            // The deadline is the earlier of one second before exp and maxMillis from now, applied
            // only when both server_time and exp exist. Example: server_time 1000 s, exp 1010 s
            // and maxMillis 20000 give min(1,009,000, 1,020,000) = 1,009,000 ms, which leaves 9 s
            // to solve.
            if (serverStart > 0 && challenge["exp"] != null && challenge["exp"].Type != JTokenType.Null)
                deadline = Math.Min(challenge.Value<double>("exp") * 1000 - 1000, clientNow() + maxMillis);
            else
                deadline = clientNow() + maxMillis;
            long tries = 0;

            using (SHA256 sha = SHA256.Create())
            {
                while (true)
                {
                    // The clock is read once per 8192 hashes, including before the first hash, so
                    // an already-passed deadline throws with tries 0. The try count travels in the
                    // exception's Data.
                    if (tries % 8192 == 0 && clientNow() >= deadline)
                    {
                        var ex = new Exception("pow_timeout_or_expired");
                        ex.Data["tries"] = tries;
                        throw ex;
                    }

                    // Only the counter bytes change between iterations, so the same buffer is
                    // hashed again in place.
                    byte[] hash = sha.ComputeHash(input);
                    tries++;

                    if (LeadingZeroBits(hash) >= bits)
                    {
                        // The nonce is copied out of input rather than from the nonce array,
                        // because only input's counter has been incremented.
                        var outNonce = new byte[nonceBytesLen];
                        Buffer.BlockCopy(input, nonceOffset, outNonce, 0, nonceBytesLen);

                        return new PowSolveResult
                        {
                            NonceB64u = Base64UrlEncode(outNonce),
                            HashHex   = BytesToHex(hash),
                            Tries     = tries
                        };
                    }

                    // uint arithmetic wraps, so after 0xFFFFFFFF the counter returns to 0.
                    IncrementUInt32BE(input, nonceOffset + nonceBytesLen - 4);
                }
            }
        }

        private static void IncrementUInt32BE(byte[] bytes, int offset)
        {
            uint value = ReadUInt32BE(bytes, offset);
            value++;
            WriteUInt32BE(bytes, offset, value);
        }

        /// <summary>
        /// Big-endian read, e.g. bytes 00 00 01 02 give 258.
        /// </summary>
        private static uint ReadUInt32BE(byte[] bytes, int offset)
        {
            return ((uint)bytes[offset] << 24) |
                   ((uint)bytes[offset + 1] << 16) |
                   ((uint)bytes[offset + 2] << 8) |
                   bytes[offset + 3];
        }

        private static void WriteUInt32BE(byte[] bytes, int offset, uint value)
        {
            bytes[offset]     = (byte)((value >> 24) & 0xFF);
            bytes[offset + 1] = (byte)((value >> 16) & 0xFF);
            bytes[offset + 2] = (byte)((value >> 8) & 0xFF);
            bytes[offset + 3] = (byte)(value & 0xFF);
        }

        /// <summary>
        /// Counts zero bits from the most significant bit of byte 0, e.g. a hash starting 00 00 1F
        /// gives 8 + 8 + 3 = 19. An all-zero 32-byte hash returns 256.
        /// </summary>
        private static int LeadingZeroBits(byte[] hash)
        {
            int count = 0;

            foreach (byte b in hash)
            {
                if (b == 0)
                {
                    count += 8;
                    continue;
                }

                for (int i = 7; i >= 0; i--)
                {
                    if ((b & (1 << i)) == 0) count++;
                    else return count;
                }
            }

            return count;
        }

        private static string BytesToHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; i++)
                sb.Append(bytes[i].ToString("x2"));
            return sb.ToString();
        }

        private static byte[] Base64UrlDecode(string value)
        {
            string s = value.Replace('-', '+').Replace('_', '/');
            // Restores the padding that Base64UrlEncode strips, e.g. length 10 gets (4 - 2) % 4 =
            // 2 '=' characters, and length 12 gets none.
            int pad = (4 - s.Length % 4) % 4;
            if (pad > 0) s += new string('=', pad);
            return Convert.FromBase64String(s);
        }

        private static string Base64UrlEncode(byte[] bytes)
        {
            // Standard Base64 made URL-safe: trailing '=' removed, '+' becomes '-' and '/' becomes
            // '_'.
            return Convert.ToBase64String(bytes)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }
    }
}
