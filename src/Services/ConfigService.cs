using PelroNia.Client.Auth;
using PelroNia.Client.Pages;
using PelroNiaAPI;
using PelroNia.Client.Model;

namespace PelroNia.Client.Services
{
    /// <summary>
    /// What the app keeps for the whole session: the backend configuration (sport centres with
    /// their fields, sports with their players per team), the translations of the current
    /// language, the signed-in user, the current match and a few flags shared between pages.
    /// </summary>
    public class ConfigService
    {
        /// <summary>
        /// Language used when the user has none of their own, or nobody is signed in.
        /// </summary>
        private static readonly string DefaultLanguage = "it";

        public ILoginService LoginService { get; set; }

        /// <summary>
        /// The configuration loaded by Init; null until then, which is how PGPage knows to call it.
        /// </summary>
        public GetConfigurationResponse Configuration { get; private set; }

        /// <summary>
        /// Set by PGPage from the browser's online and offline events.
        /// </summary>
        public bool IsOffline { get; set; } = false;

        private Dictionary<string, string> Translations;
        private string TranslationsLanguage;

        private User User;
        private Match CurrentMatch;
        private bool MapMessageShown = false;
        private bool Wristband = false;
        private bool JoinMatchRequest = false;
        private double? SignUpUserJoinMatch;
        private DateTimeOffset? MatchStart;
        private List<double> RichiesteAccesso = new List<double>();

        public ConfigService(ILoginService _Login)
        {
            LoginService = _Login;
        }

        #region Configuration

        /// <summary>
        /// Loads the configuration, then the translations of the user's language when they are not
        /// loaded yet. A failed call leaves Configuration null, so the next page tries again.
        /// </summary>
        public async Task Init()
        {
            try
            {
                var client = await LoginService.GetClient();

                var r = await client.GetConfigurationAsync();
                if (r == null || r.Status == (double)PGResultEnum.Error)
                {
                    Console.WriteLine("GetConfiguration KO " + r?.Message);
                    return;
                }
                Configuration = r;

                string lang = GetLanguage();
                if (Translations == null || TranslationsLanguage != lang)
                {
                    var t = await client.GetTranslationsAsync(new GetTranslationsRequest() { Lang = lang });
                    if (t != null && t.Status != (double)PGResultEnum.Error)
                        SetTranslations(lang, t.Translations);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Init KO " + e.Message);
            }
        }

        /// <summary>
        /// The translations the signed-out pages need.
        /// </summary>
        public async Task InitPreLogin(PGPage page)
        {
            await LoadTranslations(page, GetLanguage());
        }

        /// <summary>
        /// The translations of the signed-in user's language, the default one when the user has none.
        /// </summary>
        public async Task SetLanguage(PGPage page)
        {
            await LoadTranslations(page, GetLanguage());
        }

        private string GetLanguage()
        {
            return string.IsNullOrEmpty(User?.Last_lang) ? DefaultLanguage : User.Last_lang;
        }

        /// <summary>
        /// The page's own client may not exist yet (Home asks before its base initialization), so
        /// the call goes through the login service's client, with the page's error handling.
        /// </summary>
        private async Task LoadTranslations(PGPage page, string lang)
        {
            var r = await page.ExecuteServiceAsync(async () =>
            {
                var client = await LoginService.GetClient();
                return await client.GetTranslationsAsync(new GetTranslationsRequest() { Lang = lang });
            });

            if (r == null)
                return;

            if (r.Status == (double)PGResultEnum.Error)
                page.PopError(r.Message, null, true, true);
            else
                SetTranslations(lang, r.Translations);
        }

        private void SetTranslations(string lang, Dictionary<string, string> translations)
        {
            Translations = translations ?? new Dictionary<string, string>();
            TranslationsLanguage = lang;
        }

        /// <summary>
        /// The text in the current language, or the text itself when it has no translation. Server
        /// messages (IsWsError) and the app's own texts are looked up in the same dictionary.
        /// </summary>
        public string Translate(string text, bool IsWsError = false)
        {
            if (text == null || Translations == null)
                return text;

            if (Translations.TryGetValue(text, out string translated) && !string.IsNullOrEmpty(translated))
                return translated;

            return text;
        }

        #endregion

        #region User and match

        public User GetUser()
        {
            return User;
        }

        public void SetUser(User user)
        {
            User = user;
        }

        public Match GetCurrentMatch()
        {
            return CurrentMatch;
        }

        public void SetCurrentMatch(Match match)
        {
            CurrentMatch = match;
        }

        /// <summary>
        /// Start of the recording as this client saw it; null clears it.
        /// </summary>
        public DateTimeOffset? GetMatchStart()
        {
            return MatchStart;
        }

        public void SetMatchStart(DateTime? start)
        {
            MatchStart = start.HasValue ? new DateTimeOffset(start.Value) : null;
        }

        /// <summary>
        /// Players whose access request to the current match has been seen.
        /// </summary>
        public List<double> GetRichiesteAccesso()
        {
            return RichiesteAccesso;
        }

        public void RemoveRichiestaAccesso(double id)
        {
            RichiesteAccesso.Remove(id);
        }

        public void SetWristband(bool wristband)
        {
            Wristband = wristband;
        }

        /// <summary>
        /// True while JoinPopup is reached from JoinMatch, to ask to join rather than accept an invitation.
        /// </summary>
        public bool IsJoinMatchRequest()
        {
            return JoinMatchRequest;
        }

        public void IsJoinMatchRequest(bool joinMatchRequest)
        {
            JoinMatchRequest = joinMatchRequest;
        }

        /// <summary>
        /// Match a newly signed-up user is to join on reaching Home; null when there is none.
        /// </summary>
        public double? GetSignUpUserJoinMatch()
        {
            return SignUpUserJoinMatch;
        }

        /// <summary>
        /// 0 clears it.
        /// </summary>
        public void SetSignUpUserJoinMatch(double matchId)
        {
            SignUpUserJoinMatch = matchId == 0 ? null : matchId;
        }

        /// <summary>
        /// False the first time only, so the GPS message is shown once in the session.
        /// </summary>
        public bool HasShownMapMessage()
        {
            bool shown = MapMessageShown;
            MapMessageShown = true;
            return shown;
        }

        #endregion

        #region Sport centres and sports

        /// <summary>
        /// The configured centres, null before Init. withoutFields false keeps only the centres
        /// that have fields, the ones where a match can be created or joined.
        /// </summary>
        public ICollection<SportCenter> GetSportCenters(bool withoutFields)
        {
            if (Configuration?.SportCenters == null)
                return null;

            if (withoutFields)
                return Configuration.SportCenters;

            return Configuration.SportCenters.Where(x => x.Fields != null && x.Fields.Count > 0).ToList();
        }

        public SportCenter GetSportCenter(double? id)
        {
            return Configuration?.SportCenters?.FirstOrDefault(x => x.Id == id);
        }

        public SportCenterField GetSportCenterField(double? centreId, double? fieldId)
        {
            return GetSportCenter(centreId)?.Fields?.FirstOrDefault(x => x.Id == fieldId);
        }

        public ICollection<Sport> GetSports()
        {
            return Configuration?.Sports;
        }

        /// <summary>
        /// Players per team of the current match's sport; 0 when it is not known.
        /// </summary>
        public int GetMaxTeamPlayersNumber()
        {
            return GetMaxTeamPlayersNumber(CurrentMatch?.Id_centro, CurrentMatch?.Id_campo);
        }

        /// <summary>
        /// Players per team of the sport played on the field; 0 when it is not known.
        /// </summary>
        public int GetMaxTeamPlayersNumber(double? centreId, double? fieldId)
        {
            var field = GetSportCenterField(centreId, fieldId);
            if (field == null)
                return 0;

            var sport = GetSports()?.FirstOrDefault(x => x.Id == field.Sport_id);
            return (int)(sport?.Team_players ?? 0);
        }

        /// <summary>
        /// Players of both teams of the current match.
        /// </summary>
        public int GetMaxMatchPlayersNumber()
        {
            return 2 * GetMaxTeamPlayersNumber();
        }

        #endregion

        #region Pitch

        public List<List<string>> GetPlayersDispositionClasses()
        {
            return GetPlayersDispositionClasses(CurrentMatch);
        }

        /// <summary>
        /// Rows of CSS classes, one per shirt, for drawing the match's pitch: the first half of the
        /// rows is team 1 from its goal line to the middle, the second half team 2 from the middle
        /// to its goal line, and each half has exactly as many cells as a team has players. Teams
        /// of one or two stand in one row; larger ones have a keeper row and the others in rows of
        /// at most three (5 players: 1, 2, 2). Empty when the match's sport is not known.
        /// </summary>
        public List<List<string>> GetPlayersDispositionClasses(Match match)
        {
            var rows = new List<List<string>>();
            if (match == null)
                return rows;

            int players = GetMaxTeamPlayersNumber(match.Id_centro, match.Id_campo);
            if (players <= 0)
                return rows;

            var team = new List<List<string>>();
            if (players <= 2)
            {
                team.Add(Enumerable.Repeat($"PGPlayersRow{players}", players).ToList());
            }
            else
            {
                team.Add(new List<string>() { "PGGoalkeeper" });

                int others = players - 1;
                int otherRows = (others + 2) / 3;
                for (int i = 0; i < otherRows; i++)
                {
                    // The first rows take the remainder, so sizes differ by one at most.
                    int size = others / otherRows + (i < others % otherRows ? 1 : 0);
                    team.Add(Enumerable.Repeat($"PGPlayersRow{size}", size).ToList());
                }
            }

            rows.AddRange(team.Select(x => x.ToList()));
            // Team 2 mirrors team 1: its keeper row is the last one.
            rows.AddRange(Enumerable.Reverse(team).Select(x => x.ToList()));
            return rows;
        }

        #endregion
    }
}
