using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using FendeZa.Core;

namespace FendeZa.Platform.Account
{
    /// <summary>
    /// Http client for the FendeZa site backend.
    /// </summary>
    public sealed class SiteApiClient : IDisposable
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;
        private string _sessionToken;

        /// <summary>
        /// This is shared by all instances. Outgoing property names are camelCased, and incoming
        /// names match whatever their casing.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        };

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="baseUrl">Base URL.</param>
        public SiteApiClient(string baseUrl)
        {
            // Trailing slashes are trimmed so every path must start with "/". A base ending in
            // "api/" becomes "api", and path "/users" then joins to "api/users" without a double
            // slash.
            _baseUrl = baseUrl.TrimEnd('/');
            // The 60-second timeout applies to every request sent through this client, whatever
            // the method.
            _http = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(60),
            };
            // Every request starts with X-Client "game". SetClientKind replaces this value and
            // does not add a second one.
            _http.DefaultRequestHeaders.Add("X-Client", "game");
        }

        /// <summary>
        /// Sets the session token.
        /// </summary>
        /// <param name="token">Token.</param>
        public void SetSessionToken(string token)
        {
            _sessionToken = token;
            // A null, empty or whitespace token removes the Authorization header, so no blank
            // "Bearer" value is ever sent.
            _http.DefaultRequestHeaders.Authorization =
                string.IsNullOrWhiteSpace(token)
                    ? null
                    : new AuthenticationHeaderValue("Bearer", token);
        }

        /// <summary>
        /// Sets the client platform.
        /// </summary>
        /// <param name="platform">Canonical platform code.</param>
        public void SetClientPlatform(string platform)
        {
            // Add on the default headers appends another value instead of overwriting it. Remove
            // runs first so the header keeps only one platform value.
            _http.DefaultRequestHeaders.Remove("X-Client-Platform");
            _http.DefaultRequestHeaders.Add("X-Client-Platform", platform);
        }

        /// <summary>
        /// Sets the client kind.
        /// </summary>
        /// <param name="kind">Client kind: "game" or "server".</param>
        public void SetClientKind(string kind)
        {
            // This removes the constructor's "game" value before adding the new kind, so only one
            // X-Client value is sent.
            _http.DefaultRequestHeaders.Remove("X-Client");
            _http.DefaultRequestHeaders.Add("X-Client", kind);
        }

        /// <summary>
        /// Sends a DELETE request with a JSON body and deserializes the response as JSON.
        /// </summary>
        /// <typeparam name="T">Response type.</typeparam>
        /// <param name="path">Path.</param>
        /// <param name="payload">Body payload, or null.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Response.</returns>
        public async Task<T> DeleteJsonAsync<T>(string path, object payload, System.Threading.CancellationToken ct = default)
        {
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Delete, _baseUrl + path);
            string body;

            if (payload != null)
            {
                string json = JsonSerializer.Serialize(payload, JsonOptions);
                req.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            HttpResponseMessage response = await _http.SendAsync(req, ct);
            // The body is read before the status check so that a failed reply can carry both the
            // parsed message and the raw text.
            body = await response.Content.ReadAsStringAsync(ct);

            if (!response.IsSuccessStatusCode)
            {
                // The exception message is the server's "error" text when present, and the full
                // body stays available in ResponseBody.
                throw new SiteApiException(response.StatusCode, ParseError(body), body);
            }

            // An empty or whitespace success body returns default(T) instead of going to
            // Deserialize, which throws on empty input. The other JSON methods have no such check
            // and throw on an empty body.
            if (string.IsNullOrWhiteSpace(body))
            {
                return default(T);
            }

            return JsonSerializer.Deserialize<T>(body, JsonOptions);
        }

        /// <summary>
        /// Sends a DELETE request with a JSON body, discarding any response content.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="payload">Body payload, or null.</param>
        /// <param name="ct">Cancellation token.</param>
        public async Task DeleteJsonAsync(string path, object payload, System.Threading.CancellationToken ct = default)
        {
            // The response is deserialized as object and then dropped. A non-empty success body
            // that is not valid JSON still throws here.
            await this.DeleteJsonAsync<object>(path, payload, ct);
        }

        /// <summary>
        /// Gets JSON from path.
        /// </summary>
        /// <typeparam name="T">Type.</typeparam>
        /// <param name="path">Path.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Result.</returns>
        public async Task<T> GetJsonAsync<T>(string path, System.Threading.CancellationToken ct = default)
        {
            HttpResponseMessage response = await _http.GetAsync(_baseUrl + path, ct);
            string body = await response.Content.ReadAsStringAsync(ct);

            if (!response.IsSuccessStatusCode)
            {
                throw new SiteApiException(response.StatusCode, ParseError(body), body);
            }

            return JsonSerializer.Deserialize<T>(body, JsonOptions);
        }

        /// <summary>
        /// Sends post JSON.
        /// </summary>
        /// <typeparam name="T">Return.</typeparam>
        /// <param name="path">Path.</param>
        /// <param name="payload">Body payload.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Return.</returns>
        public async Task<T> PostJsonAsync<T>(string path, object payload, System.Threading.CancellationToken ct = default)
        {
            // A null payload is sent as an empty JSON object "{}", not as an empty body.
            string json = payload == null ? "{}" : JsonSerializer.Serialize(payload, JsonOptions);
            using StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _http.PostAsync(_baseUrl + path, content, ct);
            string body = await response.Content.ReadAsStringAsync(ct);

            if (!response.IsSuccessStatusCode)
            {
                throw new SiteApiException(response.StatusCode, ParseError(body), body);
            }

            return JsonSerializer.Deserialize<T>(body, JsonOptions);
        }

        /// <summary>
        /// Sends put JSON.
        /// </summary>
        /// <typeparam name="T">Return.</typeparam>
        /// <param name="path">Path.</param>
        /// <param name="payload">Body payload.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Return.</returns>
        public async Task<T> PutJsonAsync<T>(string path, object payload, System.Threading.CancellationToken ct = default)
        {
            string json = JsonSerializer.Serialize(payload, JsonOptions);
            using StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _http.PutAsync(_baseUrl + path, content, ct);
            string body = await response.Content.ReadAsStringAsync(ct);

            if (!response.IsSuccessStatusCode)
            {
                throw new SiteApiException(response.StatusCode, ParseError(body), body);
            }

            return JsonSerializer.Deserialize<T>(body, JsonOptions);
        }

        /// <summary>
        /// Sends patch JSON.
        /// </summary>
        /// <typeparam name="T">Return.</typeparam>
        /// <param name="path">Path.</param>
        /// <param name="payload">Body payload.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Return.</returns>
        public async Task<T> PatchJsonAsync<T>(string path, object payload, System.Threading.CancellationToken ct = default)
        {
            string json = JsonSerializer.Serialize(payload, JsonOptions);
            using StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Patch, _baseUrl + path)
            {
                Content = content,
            };

            HttpResponseMessage response = await _http.SendAsync(req, ct);
            string body = await response.Content.ReadAsStringAsync(ct);

            if (!response.IsSuccessStatusCode)
            {
                throw new SiteApiException(response.StatusCode, ParseError(body), body);
            }

            return JsonSerializer.Deserialize<T>(body, JsonOptions);
        }

        /// <summary>
        /// Sends delete.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Result.</returns>
        public async Task DeleteAsync(string path, System.Threading.CancellationToken ct = default)
        {
            // The body is read only when the request fails. A successful reply's content is never
            // read.
            HttpResponseMessage response = await _http.DeleteAsync(_baseUrl + path, ct);

            if (!response.IsSuccessStatusCode)
            {
                string body = await response.Content.ReadAsStringAsync(ct);
                // Only the parsed message is passed here, so ResponseBody stays null for errors
                // from this method.
                throw new SiteApiException(response.StatusCode, ParseError(body));
            }
        }

        /// <summary>
        /// Parses error.
        /// </summary>
        /// <param name="body">Body.</param>
        /// <returns>Result.</returns>
        private static string ParseError(string body)
        {
            // Anything that cannot be read as an object with a string "error" property returns the
            // whole body as the message. This covers non-JSON text, an empty body, a root that is
            // not an object, and an "error" that is not a string.
            try
            {
                using JsonDocument doc = JsonDocument.Parse(body);
                
                // Only a top-level "error" property is recognised. Other error shapes fall through
                // to the raw body.
                if (doc.RootElement.TryGetProperty("error", out JsonElement err))
                {
                    // A JSON null "error" value gives a null string, so the raw body is used
                    // instead.
                    return err.GetString() ?? body;
                }
            }
            catch
            {
                // Ignore.
            }

            return body;
        }

        /// <summary>
        /// This disposes the HttpClient, along with its default headers and token. The instance
        /// cannot send requests afterwards.
        /// </summary>
        public void Dispose()
        {
            _http.Dispose();
        }
    }

    /// <summary>
    /// Site API exception.
    /// </summary>
    public sealed class SiteApiException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="statusCode">Status code.</param>
        /// <param name="message">Messsage.</param>
        /// <param name="responseBody">Body response.</param>
        public SiteApiException(System.Net.HttpStatusCode statusCode, string message, string responseBody = null)
            : base(message)
        {
            StatusCode = statusCode;
            // This may be null when the caller does not pass the raw body.
            ResponseBody = responseBody;
        }

        /// <summary>
        /// Gets status code.
        /// </summary>
        public System.Net.HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Gets response body.
        /// </summary>
        public string ResponseBody { get; }
    }
}
