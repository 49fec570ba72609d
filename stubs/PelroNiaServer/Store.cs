// Part of the stand-in for the app's host and backend: the in-memory state, seeded from data.json,
// and the rules each backend call applies to it.
using System.Text.Json;
using System.Text.Json.Serialization;
using PelroNiaAPI;

namespace PelroNiaServer;

public class UserData
{
    public double Id { get; set; }
    public string Nome { get; set; }
    public string Cognome { get; set; }
    public string Email { get; set; }
    public string Pword { get; set; }
    public string Logo { get; set; }
    public string Edit_url { get; set; }
    public string Last_lang { get; set; }
    public string Facebook_token { get; set; }
    /// <summary>Ids of the users this one follows.</summary>
    public List<double> Follows { get; set; } = new();
}

/// <summary>
/// Status and Invite_status use the values of src/Model/States.cs.
/// </summary>
public class MatchData
{
    public double Id { get; set; }
    public double Id_owner { get; set; }
    public double Id_centro { get; set; }
    public double Id_campo { get; set; }
    public double Status { get; set; }
    public DateTimeOffset? Time_start { get; set; }
    public DateTimeOffset? Rec_start { get; set; }
    public double? Coord_lat { get; set; }
    public double? Coord_lng { get; set; }
    public List<MatchPlayerData> Players { get; set; } = new();
}

public class MatchPlayerData
{
    public double Id_user { get; set; }
    public double Invite_status { get; set; }
    public double Team { get; set; }
    public double Position { get; set; }
    public string Wristband_code { get; set; }
}

public class HighlightData
{
    public double Id { get; set; }
    public double Id_user { get; set; }
    public bool Published { get; set; }
    public string Title { get; set; }
    public DateTimeOffset? Date_publish { get; set; }
    public string Url_highlight { get; set; }
    public string Video_url { get; set; }
    public string Thumbnail { get; set; }
}

public class RecordedMatchData
{
    public double Id_user { get; set; }
    public DateTimeOffset? Time_start { get; set; }
    public string Url_match { get; set; }
    public string Thumbnail { get; set; }
}

/// <summary>
/// Id_user receives it, Id_from caused it; Id_match is the match it is about, if any.
/// </summary>
public class NotificationData
{
    public double Id { get; set; }
    public double Id_user { get; set; }
    public double Tipo { get; set; }
    public double Id_from { get; set; }
    public double? Id_match { get; set; }
    public double? Totale { get; set; }
    public DateTimeOffset? Ref_time { get; set; }
    public string Ref_url { get; set; }
    public bool Is_read { get; set; }
    public bool Has_popup { get; set; }
}

public class Store
{
    public List<UserData> Users { get; set; } = new();
    public List<Sport> Sports { get; set; } = new();
    public List<SportCenter> SportCenters { get; set; } = new();
    public List<HighlightData> Highlights { get; set; } = new();
    public List<RecordedMatchData> RecordedMatches { get; set; } = new();
    public List<NotificationData> Notifications { get; set; } = new();
    public List<MatchData> Matches { get; set; } = new();
    /// <summary>Language → key → text, as ConfigService translates.</summary>
    public Dictionary<string, Dictionary<string, string>> Translations { get; set; } = new();

    /// <summary>Every token issued since start → its user id.</summary>
    [JsonIgnore]
    public Dictionary<string, double> Tokens { get; } = new();

    /// <summary>Placeholder image of a recorded match (src/wwwroot/Images).</summary>
    private const string MatchImage = "Images/highlight.png";
    private const string NoMatch = "Partita non trovata";

    public static Store Load(string path) =>
        JsonSerializer.Deserialize<Store>(File.ReadAllText(path),
            new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });

    //
    // Sign-in and registration
    //

    public double? UserOfToken(string token) =>
        !string.IsNullOrEmpty(token) && Tokens.TryGetValue(token, out var id) ? id : null;

    public bool HasFacebookToken(string accessToken) => UserOfFacebookToken(accessToken) != null;

    public DoLoginResponse Login(DoLoginRequest r)
    {
        var u = Users.FirstOrDefault(x => string.Equals(x.Email, r?.Email?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (u == null || u.Pword != r.Pword)
            return Refuse<DoLoginResponse>("E-mail o password non corretti");
        return SignIn(u);
    }

    public DoLoginResponse LoginFacebook(DoLoginFacebookRequest r)
    {
        var u = UserOfFacebookToken(r?.Input_token);
        if (u == null)
            return Refuse<DoLoginResponse>("Nessun utente associato a questo accesso Facebook");
        return SignIn(u);
    }

    public DoLoginResponse Register(DoRegisterRequest r)
    {
        if (string.IsNullOrWhiteSpace(r?.Name) || string.IsNullOrWhiteSpace(r.Surname) ||
            string.IsNullOrWhiteSpace(r.Email) || string.IsNullOrEmpty(r.Pword))
            return Refuse<DoLoginResponse>("Nome, cognome, e-mail e password sono obbligatori");
        if (Users.Any(x => string.Equals(x.Email, r.Email.Trim(), StringComparison.OrdinalIgnoreCase)))
            return Refuse<DoLoginResponse>("Esiste già un utente con questa e-mail");

        var u = new UserData
        {
            Id = NextId(Users.Select(x => x.Id)),
            Nome = r.Name.Trim(),
            Cognome = r.Surname.Trim(),
            Email = r.Email.Trim(),
            Pword = r.Pword,
            Logo = "Images/avatar.png",
            Edit_url = "Profile",
            Last_lang = "it",
        };
        Users.Add(u);
        return SignIn(u);
    }

    private DoLoginResponse SignIn(UserData u)
    {
        string token = Jwt.Issue(u.Id, u.Nome + " " + u.Cognome);
        Tokens[token] = u.Id;
        return Done(new DoLoginResponse
        {
            User = new User { Id = u.Id, Token = token, Nome = u.Nome, Cognome = u.Cognome, Logo = u.Logo, Edit_url = u.Edit_url, Last_lang = u.Last_lang }
        });
    }

    private UserData UserOfFacebookToken(string accessToken) =>
        string.IsNullOrEmpty(accessToken) ? null : Users.FirstOrDefault(x => x.Facebook_token == accessToken);

    //
    // Configuration and sport centres
    //

    public GetConfigurationResponse GetConfiguration() =>
        Done(new GetConfigurationResponse { SportCenters = SportCenters, Sports = Sports });

    /// <summary>"it-IT" reads as "it"; an unknown language has no translations.</summary>
    public GetTranslationsResponse GetTranslations(GetTranslationsRequest r)
    {
        string lang = (r?.Lang ?? "").Split('-')[0].ToLowerInvariant();
        return Done(new GetTranslationsResponse { Translations = Translations.GetValueOrDefault(lang) ?? new() });
    }

    /// <summary>Centres whose name or city contain the text; all of them for no text.</summary>
    public GetSportCentersResponse GetSportCenters(GetSportCentersRequest r)
    {
        string text = r?.Search_string?.Trim() ?? "";
        return Done(new GetSportCentersResponse
        {
            Items = SportCenters.Where(c => text == "" || Has(c.Nome, text) || Has(c.Citta, text)).ToList()
        });
    }

    //
    // Matches
    //

    /// <summary>
    /// A match at the field's centre owned by the caller, who is its first player (confirmed,
    /// team 0). A start more than 5 minutes ago is refused, the slack the page allows too.
    /// </summary>
    public DoCreateMatchResponse CreateMatch(double me, DoCreateMatchRequest r)
    {
        var centre = SportCenters.FirstOrDefault(c => c.Fields?.Any(f => f.Id == r?.Id_campo) == true);
        if (centre == null)
            return Refuse<DoCreateMatchResponse>("Campo non trovato");
        if (r.Time_start == null || r.Time_start < DateTimeOffset.Now.AddMinutes(-5))
            return Refuse<DoCreateMatchResponse>("Data o ora non corretti: la partita non può iniziare nel passato");

        var m = new MatchData
        {
            Id = NextId(Matches.Select(x => x.Id)),
            Id_owner = me,
            Id_centro = centre.Id.Value,
            Id_campo = r.Id_campo.Value,
            Status = 0,
            Time_start = r.Time_start,
        };
        m.Players.Add(new MatchPlayerData { Id_user = me, Invite_status = 5 });
        Matches.Add(m);
        return Done(new DoCreateMatchResponse { Match = ToMatch(m, me) });
    }

    public GetMatchByIdResponse GetMatch(double me, GetMatchByIdRequest r)
    {
        var m = FindMatch(r?.Match_id);
        if (m == null)
            return Refuse<GetMatchByIdResponse>(NoMatch);
        return Done(new GetMatchByIdResponse { Match = ToMatch(m, me) });
    }

    public GetMatchStatusByIdResponse GetMatchStatus(GetMatchStatusByIdRequest r)
    {
        var m = FindMatch(r?.Match_id);
        if (m == null)
            return Refuse<GetMatchStatusByIdResponse>(NoMatch);
        return Done(new GetMatchStatusByIdResponse { MatchStatus = new MatchStatus { Rec_start = m.Rec_start } });
    }

    /// <summary>
    /// Owner only. 2 puts the match on the field; 10 asks the centre's cameras to record, which
    /// the stand-in plays by recording at once (11, Rec_start now); 20 stops the recording (21)
    /// and the match joins its confirmed players' recorded matches; 99 cancels a match that is
    /// not recording.
    /// </summary>
    public ChangeMatchStatusResponse ChangeMatchStatus(double me, ChangeMatchStatusRequest r)
    {
        var m = FindMatch(r?.Match_id);
        if (m == null)
            return Refuse<ChangeMatchStatusResponse>(NoMatch);
        if (m.Id_owner != me)
            return Refuse<ChangeMatchStatusResponse>("Solo il proprietario può cambiare lo stato della partita");

        bool preparing = m.Status <= 2 || m.Status == 10;
        switch (r.Status)
        {
            case 2:
                if (m.Status > 2)
                    return Refuse<ChangeMatchStatusResponse>("La partita è già in registrazione o conclusa");
                m.Status = 2;
                break;
            case 10:
                if (!preparing)
                    return Refuse<ChangeMatchStatusResponse>("La registrazione è già avviata o la partita è conclusa");
                m.Status = 11;
                m.Rec_start = DateTimeOffset.Now;
                m.Coord_lat = r.Coord_lat;
                m.Coord_lng = r.Coord_lng;
                break;
            case 20:
                if (m.Status != 10 && m.Status != 11)
                    return Refuse<ChangeMatchStatusResponse>("La registrazione non è in corso");
                m.Status = 21;
                foreach (var p in m.Players.Where(p => p.Invite_status == 5))
                {
                    RecordedMatches.Add(new RecordedMatchData { Id_user = p.Id_user, Time_start = m.Rec_start ?? m.Time_start, Url_match = MatchImage, Thumbnail = MatchImage });
                    if (p.Id_user != m.Id_owner)
                        Notify(p.Id_user, 3, m.Id_owner, m, "Home/false/matches");
                }
                break;
            case 99:
                if (!preparing)
                    return Refuse<ChangeMatchStatusResponse>("Partita non cancellabile: è in registrazione o conclusa");
                m.Status = 99;
                break;
            default:
                return Refuse<ChangeMatchStatusResponse>("Stato della partita non valido");
        }
        return Done(new ChangeMatchStatusResponse { Match = ToMatch(m, me) });
    }

    /// <summary>The open matches (status below 10) at the centre, soonest first.</summary>
    public GetMatchesToJoinResponse GetMatchesToJoin(double me, GetMatchesToJoinRequest r) =>
        Done(new GetMatchesToJoinResponse
        {
            Matches = Matches.Where(m => m.Id_centro == r?.Id_centro && m.Status < 10)
                .OrderBy(m => m.Time_start)
                .Select(m => new MatchLight
                {
                    Id = m.Id,
                    Id_centro = m.Id_centro,
                    Id_campo = m.Id_campo,
                    Time_start = m.Time_start,
                    Owner = ToPlayer(FindUser(m.Id_owner), me),
                }).ToList()
        });

    /// <summary>The caller asks to join an open match (1); the owner gets a type-5 notification.</summary>
    public Response JoinMatch(double me, SetUserJoinMatchRequest r)
    {
        var m = FindMatch(r?.Match_id);
        if (m == null)
            return Refuse<Response>(NoMatch);
        if (m.Status >= 10)
            return Refuse<Response>("La partita non accetta più giocatori");
        var e = m.Players.FirstOrDefault(p => p.Id_user == me);
        if (e != null)
            return Refuse<Response>(e.Invite_status switch
            {
                0 => "Sei già stato invitato a questa partita",
                1 => "Hai già chiesto di partecipare a questa partita",
                _ => "Fai già parte di questa partita",
            });
        if (Active(m) >= MaxPlayers(m))
            return Refuse<Response>("La partita è al completo");

        m.Players.Add(new MatchPlayerData { Id_user = me, Invite_status = 1 });
        Notify(m.Id_owner, 5, me, m);
        return Done(new Response());
    }

    //
    // Players of a match
    //

    /// <summary>Other users whose name contains the text; all of them for no text.</summary>
    public GetSuggestedPlayersResponse GetSuggestedPlayers(double me, GetSuggestedPlayersRequest r)
    {
        string text = r?.Search_string?.Trim() ?? "";
        return Done(new GetSuggestedPlayersResponse
        {
            Items = Users.Where(u => u.Id != me && (text == "" || Has(u.Nome + " " + u.Cognome, text)))
                .OrderBy(u => u.Nome).ThenBy(u => u.Cognome)
                .Select(u => ToPlayer(u, me)).ToList()
        });
    }

    /// <summary>
    /// The owner invites players; anyone else may only invite themselves (Home's sign-up join).
    /// Each new player is invited (0) in team 0 and gets a type-1 notification; players already
    /// in the match are left as they are. The match goes from 0 to 1.
    /// </summary>
    public InviteMatchPlayersResponse InvitePlayers(double me, InviteMatchPlayersRequest r)
    {
        var m = FindMatch(r?.Match_id);
        if (m == null)
            return Refuse<InviteMatchPlayersResponse>(NoMatch);
        if (m.Status >= 10)
            return Refuse<InviteMatchPlayersResponse>("La partita non accetta più inviti");
        var ids = (r.Players ?? new List<double>()).Distinct().ToList();
        if (m.Id_owner != me && ids.Any(id => id != me))
            return Refuse<InviteMatchPlayersResponse>("Solo il proprietario della partita può invitare altri giocatori");
        if (ids.Any(id => FindUser(id) == null))
            return Refuse<InviteMatchPlayersResponse>("Giocatore non trovato");
        var added = ids.Where(id => !m.Players.Any(p => p.Id_user == id)).ToList();
        if (Active(m) + added.Count > MaxPlayers(m))
            return Refuse<InviteMatchPlayersResponse>("Massimo numero di giocatori raggiunto!");

        foreach (var id in added)
        {
            m.Players.Add(new MatchPlayerData { Id_user = id, Invite_status = 0 });
            Notify(id, 1, me, m);
        }
        if (m.Status == 0)
            m.Status = 1;
        return Done(new InviteMatchPlayersResponse());
    }

    /// <summary>
    /// 5 confirms: the invited player accepting, or the owner accepting an access request. 9
    /// removes the player from the match: the owner removing anyone else, or a player declining,
    /// withdrawing or leaving. Ended or cancelled matches change no more.
    /// </summary>
    public Response SetInvitationStatus(double me, SetUserMatchInvitationStatusRequest r)
    {
        var m = FindMatch(r?.Match_id);
        if (m == null)
            return Refuse<Response>(NoMatch);
        if (Closed(m))
            return Refuse<Response>("La partita è conclusa o annullata");
        var e = m.Players.FirstOrDefault(p => p.Id_user == r.Player_id);
        if (e == null)
            return Refuse<Response>("Il giocatore non fa parte della partita");
        bool owner = m.Id_owner == me, self = r.Player_id == me;

        if (r.Status == 5)
        {
            if (e.Invite_status == 5 && (self || owner))
                return Done(new Response());
            if (!(self && e.Invite_status == 0) && !(owner && e.Invite_status == 1))
                return Refuse<Response>("Non puoi confermare questo giocatore");
            if (e.Invite_status == 1 && Active(m) >= MaxPlayers(m))
                return Refuse<Response>("Massimo numero di giocatori raggiunto!");
            e.Invite_status = 5;
            return Done(new Response());
        }
        if (r.Status == 9)
        {
            if (self && owner)
                return Refuse<Response>("Il proprietario non può lasciare la partita: può cancellarla");
            if (!self && !owner)
                return Refuse<Response>("Solo il proprietario può rimuovere un altro giocatore");
            m.Players.Remove(e);
            return Done(new Response());
        }
        return Refuse<Response>("Stato dell'invito non valido");
    }

    /// <summary>The owner puts a player of the match in team 0, 1 or 2 at a position.</summary>
    public Response SetTeam(double me, SetUserMatchTeamRequest r)
    {
        var m = FindMatch(r?.Match_id);
        if (m == null)
            return Refuse<Response>(NoMatch);
        if (m.Id_owner != me)
            return Refuse<Response>("Solo il proprietario può comporre le squadre");
        if (Closed(m))
            return Refuse<Response>("La partita è conclusa o annullata");
        var e = m.Players.FirstOrDefault(p => p.Id_user == r.Player_id);
        if (e == null)
            return Refuse<Response>("Il giocatore non fa parte della partita");
        if (r.Team is not (0d or 1d or 2d) || r.Position < 0)
            return Refuse<Response>("Squadra o posizione non valida");
        e.Team = r.Team.Value;
        e.Position = r.Position ?? 0;
        return Done(new Response());
    }

    /// <summary>
    /// The caller, a confirmed player of the match, wears the wristband with that code; an empty
    /// code, or one already bound in that match, is refused.
    /// </summary>
    public Response BindWristband(double me, BindPlayerWristbandRequest r)
    {
        string code = r?.Wristband_code?.Trim();
        if (string.IsNullOrEmpty(code))
            return Refuse<Response>("Codice del braccialetto mancante");
        var m = FindMatch(r.Match_id);
        if (m == null)
            return Refuse<Response>(NoMatch);
        if (Closed(m))
            return Refuse<Response>("La partita è conclusa o annullata");
        var e = m.Players.FirstOrDefault(p => p.Id_user == me && p.Invite_status == 5);
        if (e == null)
            return Refuse<Response>("Non fai parte di questa partita");
        if (m.Players.Any(p => p.Wristband_code == code))
            return Refuse<Response>("Braccialetto già associato in questa partita");
        e.Wristband_code = code;
        return Done(new Response());
    }

    //
    // Notifications and follows
    //

    /// <summary>
    /// The caller's notifications, newest first, as they were before Mark_as_read 1 marks them
    /// read.
    /// </summary>
    public GetUserNotificationsResponse GetNotifications(double me, GetUserNotificationsRequest r)
    {
        var mine = Notifications.Where(n => n.Id_user == me && Live(n))
            .OrderByDescending(n => n.Ref_time).ThenByDescending(n => n.Id).ToList();
        var answer = mine.Select(n => ToNotification(n, me)).ToList();
        if (r?.Mark_as_read == 1)
            mine.ForEach(n => n.Is_read = true);
        return Done(new GetUserNotificationsResponse { Notifications = answer });
    }

    /// <summary>
    /// Unread notifications, recorded matches, and the caller's active match: one not ended or
    /// cancelled that the caller owns (preferred), plays in (5) or asked to join (1); the newest
    /// one when there are more.
    /// </summary>
    public GetUserNotificationsCountResponse GetNotificationsCount(double me)
    {
        var active = Matches
            .Where(m => !Closed(m) && (m.Id_owner == me || m.Players.Any(p => p.Id_user == me && (p.Invite_status == 5 || p.Invite_status == 1))))
            .OrderByDescending(m => m.Id_owner == me).ThenByDescending(m => m.Id)
            .FirstOrDefault();
        return Done(new GetUserNotificationsCountResponse
        {
            Notifications = new PelroNiaAPI.Notifications
            {
                Totale = Notifications.Count(n => n.Id_user == me && !n.Is_read && Live(n)),
                Matches = RecordedMatches.Count(x => x.Id_user == me),
            },
            ActiveMatch = active == null ? null : ToMatch(active, me),
        });
    }

    public Response SetNotificationRead(double me, SetUserNotificationReadRequest r)
    {
        var n = Notifications.FirstOrDefault(x => x.Id == r?.Id_notification && x.Id_user == me);
        if (n == null)
            return Refuse<Response>("Notifica non trovata");
        n.Is_read = true;
        return Done(new Response());
    }

    /// <summary>Azione 1 follows (the user gets a type-4 notification), 0 unfollows.</summary>
    public Response SetFollow(double me, SetUserFollowRequest r)
    {
        var u = FindUser(r?.Id_utente);
        if (u == null || u.Id == me)
            return Refuse<Response>("Utente non valido");
        var follows = FindUser(me).Follows;
        if (r.Azione == 1)
        {
            if (!follows.Contains(u.Id))
            {
                follows.Add(u.Id);
                Notify(u.Id, 4, me);
            }
        }
        else if (r.Azione == 0)
            follows.Remove(u.Id);
        else
            return Refuse<Response>("Azione non valida");
        return Done(new Response());
    }

    //
    // Highlights and recorded matches
    //

    /// <summary>Search_type 3 the caller's unpublished, 2 the caller's published, 1 all published.</summary>
    public GetHighlightsResponse GetHighlights(double me, GetHighlightsRequest r)
    {
        Func<HighlightData, bool> pick = r?.Search_type switch
        {
            3 => h => h.Id_user == me && !h.Published,
            2 => h => h.Id_user == me && h.Published,
            1 => h => h.Published,
            _ => null,
        };
        if (pick == null)
            return Refuse<GetHighlightsResponse>("Tipo di ricerca non valido");
        return Done(new GetHighlightsResponse
        {
            Highlights = Highlights.Where(pick).OrderByDescending(h => h.Date_publish)
                .Select(h => new Highlight { Id = h.Id, Title = h.Title, Date_publish = h.Date_publish, Url_highlight = h.Url_highlight, Video_url = h.Video_url, Thumbnail = h.Thumbnail })
                .ToList()
        });
    }

    public GetMatchesResponse GetRecordedMatches(double me) =>
        Done(new GetMatchesResponse
        {
            Matches = RecordedMatches.Where(x => x.Id_user == me).OrderByDescending(x => x.Time_start)
                .Select(x => new RecordedMatch { Time_start = x.Time_start, Url_match = x.Url_match, Thumbnail = x.Thumbnail })
                .ToList()
        });

    //
    // Helpers
    //

    private static T Done<T>(T r) where T : Response
    {
        r.Status = 1;
        return r;
    }

    private static T Refuse<T>(string message) where T : Response, new() => new T { Status = 0, Message = message };

    private static double NextId(IEnumerable<double> ids) => ids.DefaultIfEmpty(0).Max() + 1;

    private static bool Has(string text, string part) => text != null && text.Contains(part, StringComparison.OrdinalIgnoreCase);

    private UserData FindUser(double? id) => Users.FirstOrDefault(u => u.Id == id);

    private MatchData FindMatch(double? id) => Matches.FirstOrDefault(m => m.Id == id);

    private static bool Closed(MatchData m) => m.Status == 21 || m.Status == 99;

    /// <summary>Invited and confirmed players, the owner included.</summary>
    private static int Active(MatchData m) => m.Players.Count(p => p.Invite_status == 0 || p.Invite_status == 5);

    /// <summary>Both teams full: twice the players per team of the field's sport.</summary>
    private int MaxPlayers(MatchData m)
    {
        var sportId = SportCenters.SelectMany(c => c.Fields ?? new List<SportCenterField>()).FirstOrDefault(f => f.Id == m.Id_campo)?.Sport_id;
        return 2 * (int)(Sports.FirstOrDefault(s => s.Id == sportId)?.Team_players ?? 5);
    }

    /// <summary>
    /// An invitation (1) or access request (5) is shown only while it is still pending; once it
    /// is answered, withdrawn or its match closed, it is gone.
    /// </summary>
    private bool Live(NotificationData n)
    {
        if (n.Tipo != 1 && n.Tipo != 5)
            return true;
        var m = FindMatch(n.Id_match);
        double who = n.Tipo == 1 ? n.Id_user : n.Id_from;
        double pending = n.Tipo == 1 ? 0 : 1;
        return m != null && !Closed(m) && m.Players.Any(p => p.Id_user == who && p.Invite_status == pending);
    }

    private void Notify(double to, double tipo, double from, MatchData m = null, string url = null) =>
        Notifications.Add(new NotificationData
        {
            Id = NextId(Notifications.Select(x => x.Id)),
            Id_user = to,
            Tipo = tipo,
            Id_from = from,
            Id_match = m?.Id,
            Ref_time = DateTimeOffset.Now,
            Ref_url = url,
            Has_popup = true,
        });

    /// <summary>
    /// A user as the caller sees them: Userfollow 1 when the caller follows them; with a match
    /// entry, also the invitation status, team, position and wristband flag.
    /// </summary>
    private Player ToPlayer(UserData u, double me, MatchPlayerData e = null)
    {
        if (u == null)
            return null;
        return new Player
        {
            Id = u.Id,
            Nome = u.Nome,
            Cognome = u.Cognome,
            Logo = u.Logo,
            Userfollow = FindUser(me)?.Follows.Contains(u.Id) == true ? 1 : 0,
            Invite_status = e?.Invite_status,
            Team = e?.Team,
            Position = e?.Position,
            Has_wristband = e == null ? null : string.IsNullOrEmpty(e.Wristband_code) ? 0 : 1,
        };
    }

    private Match ToMatch(MatchData m, double me) => new Match
    {
        Id = m.Id,
        Id_owner = m.Id_owner,
        Id_centro = m.Id_centro,
        Id_campo = m.Id_campo,
        Status = m.Status,
        Time_start = m.Time_start,
        Players = m.Players.Select(e => ToPlayer(FindUser(e.Id_user), me, e)).ToList(),
    };

    private Notification ToNotification(NotificationData n, double me)
    {
        var m = FindMatch(n.Id_match);
        return new Notification
        {
            Id = n.Id,
            Tipo = n.Tipo,
            Is_read = n.Is_read ? 1 : 0,
            Has_popup = n.Has_popup ? 1 : 0,
            Totale = n.Totale,
            Ref_time = n.Ref_time,
            Ref_url = n.Ref_url,
            Player = ToPlayer(FindUser(n.Id_from), me),
            MatchInvitation = m == null ? null : new MatchInvitation { Id_match = m.Id, Id_centro = m.Id_centro, Id_campo = m.Id_campo, Time_start = m.Time_start },
        };
    }
}
