using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace PelroNiaAPI
{
    /// <summary>
    /// The app's client for its backend. Each operation POSTs its request as JSON to
    /// {BaseUrl}api/{Operation} and reads the answer as JSON, property names as the C# names.
    /// The caller identifies itself through the Authorization header of the HttpClient it hands in
    /// (the raw token, no scheme); a bare HttpClient calls signed out.
    /// </summary>
    public class Client
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        private readonly HttpClient _httpClient;
        private string _baseUrl;

        /// <summary>
        /// Base address every new client starts from; Program.cs sets it at start.
        /// </summary>
        public static string DefaultBaseUrl { get; set; } = "";

        public Client(HttpClient httpClient)
        {
            _httpClient = httpClient;
            BaseUrl = DefaultBaseUrl;
        }

        /// <summary>
        /// Base address of the backend, always ending with '/'. Empty leaves the addresses relative
        /// to the HttpClient's own BaseAddress.
        /// </summary>
        public string BaseUrl
        {
            get { return _baseUrl; }
            set
            {
                _baseUrl = value ?? "";
                if (_baseUrl.Length > 0 && !_baseUrl.EndsWith("/"))
                    _baseUrl += "/";
            }
        }

        /// <summary>True when the HttpClient carries no Authorization header.</summary>
        public bool NullAuth()
        {
            return _httpClient.DefaultRequestHeaders.Authorization == null;
        }

        /// <summary>The token in the Authorization header, or null.</summary>
        public string GetToken()
        {
            return _httpClient.DefaultRequestHeaders.Authorization?.ToString();
        }

        // Sign-in and registration

        public Task<DoLoginResponse> DoLoginAsync(DoLoginRequest body)
            => PostAsync<DoLoginResponse>("DoLogin", body);

        public Task<DoLoginResponse> DoLoginFacebookAsync(DoLoginFacebookRequest body)
            => PostAsync<DoLoginResponse>("DoLoginFacebook", body);

        public Task<DoLoginResponse> DoRegisterAsync(DoRegisterRequest body)
            => PostAsync<DoLoginResponse>("DoRegister", body);

        // Configuration

        public Task<GetConfigurationResponse> GetConfigurationAsync()
            => PostAsync<GetConfigurationResponse>("GetConfiguration", null);

        public Task<GetTranslationsResponse> GetTranslationsAsync(GetTranslationsRequest body)
            => PostAsync<GetTranslationsResponse>("GetTranslations", body);

        // Notifications and follows

        public Task<GetUserNotificationsResponse> GetUserNotificationsAsync(GetUserNotificationsRequest body)
            => PostAsync<GetUserNotificationsResponse>("GetUserNotifications", body);

        public Task<GetUserNotificationsCountResponse> GetUserNotificationsCountAsync()
            => PostAsync<GetUserNotificationsCountResponse>("GetUserNotificationsCount", null);

        public Task<Response> SetUserNotificationReadAsync(SetUserNotificationReadRequest body)
            => PostAsync<Response>("SetUserNotificationRead", body);

        public Task<Response> SetUserFollowAsync(SetUserFollowRequest body)
            => PostAsync<Response>("SetUserFollow", body);

        // Sport centres

        public Task<GetSportCentersResponse> GetSportCentersAsync(GetSportCentersRequest body)
            => PostAsync<GetSportCentersResponse>("GetSportCenters", body);

        // Matches

        public Task<DoCreateMatchResponse> DoCreaMatchAsync(DoCreateMatchRequest body)
            => PostAsync<DoCreateMatchResponse>("DoCreaMatch", body);

        public Task<GetMatchByIdResponse> GetMatchByIdAsync(GetMatchByIdRequest body)
            => PostAsync<GetMatchByIdResponse>("GetMatchById", body);

        public Task<GetMatchStatusByIdResponse> GetMatchStatusByIdAsync(GetMatchStatusByIdRequest body)
            => PostAsync<GetMatchStatusByIdResponse>("GetMatchStatusById", body);

        public Task<ChangeMatchStatusResponse> ChangeMatchRecordingStatusAsync(ChangeMatchStatusRequest body)
            => PostAsync<ChangeMatchStatusResponse>("ChangeMatchRecordingStatus", body);

        public Task<GetMatchesToJoinResponse> GetMatchesToJoinAsync(GetMatchesToJoinRequest body)
            => PostAsync<GetMatchesToJoinResponse>("GetMatchesToJoin", body);

        public Task<Response> SetUserJoinMatchAsync(SetUserJoinMatchRequest body)
            => PostAsync<Response>("SetUserJoinMatch", body);

        // Players of a match

        public Task<GetSuggestedPlayersResponse> GetSuggestedPlayersAsync(GetSuggestedPlayersRequest body)
            => PostAsync<GetSuggestedPlayersResponse>("GetSuggestedPlayers", body);

        public Task<InviteMatchPlayersResponse> InviteMatchPlayersAsync(InviteMatchPlayersRequest body)
            => PostAsync<InviteMatchPlayersResponse>("InviteMatchPlayers", body);

        public Task<Response> SetUserMatchInvitationStatusAsync(SetUserMatchInvitationStatusRequest body)
            => PostAsync<Response>("SetUserMatchInvitationStatus", body);

        public Task<Response> SetUserMatchTeamAsync(SetUserMatchTeamRequest body)
            => PostAsync<Response>("SetUserMatchTeam", body);

        public Task<Response> BindPlayerWristbandAsync(BindPlayerWristbandRequest body)
            => PostAsync<Response>("BindPlayerWristband", body);

        // Highlights and recorded matches

        public Task<GetHighlightsResponse> GetHighlightsAsync(GetHighlightsRequest body)
            => PostAsync<GetHighlightsResponse>("GetHighlights", body);

        public Task<GetMatchesResponse> GetMatchesAsync()
            => PostAsync<GetMatchesResponse>("GetMatches", null);

        /// <summary>
        /// POSTs body (none when null) to the operation and reads the answer; an answer that is not
        /// 2xx, or not readable, throws ApiException.
        /// </summary>
        private async Task<T> PostAsync<T>(string operation, object body) where T : class
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "api/" + operation);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (body != null)
            {
                string json = JsonSerializer.Serialize(body, body.GetType(), JsonOptions);
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            using var response = await _httpClient.SendAsync(request);
            int status = (int)response.StatusCode;
            string text = response.Content == null ? "" : await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new ApiException($"The HTTP status code of the response was not expected ({status}).", status, text);

            try
            {
                return JsonSerializer.Deserialize<T>(text, JsonOptions);
            }
            catch (JsonException e)
            {
                throw new ApiException("Could not deserialize the response body.", status, text, e);
            }
        }
    }

    /// <summary>
    /// An answer the client could not use: a status that is not 2xx, or a body that is not the
    /// expected JSON. Response holds the answer's text.
    /// </summary>
    public class ApiException : Exception
    {
        public int StatusCode { get; }

        public string Response { get; }

        public ApiException(string message, int statusCode, string response, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }
}
