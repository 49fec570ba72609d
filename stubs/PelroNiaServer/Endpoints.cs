// Part of the stand-in for the app's host and backend: the two host endpoints PGPage calls and one
// POST api/{Operation} per PelroNiaAPI.Client operation.
using PelroNia.Shared.Model;
using PelroNiaAPI;

namespace PelroNiaServer;

public static class Endpoints
{
    public static void Map(WebApplication app)
    {
        // The app's own host
        app.MapGet("SigInFacebook/getfacebookappid", (IConfiguration config) => config["Facebook:AppId"]);
        app.MapPost("user/getfacebookjwt", (FacebookAuthRequest request, Store store) =>
        {
            lock (store) return store.HasFacebookToken(request?.AccessToken) ? "true" : "false";
        });

        // Open: sign-in, registration, translations
        Api<DoLoginRequest>(app, "DoLogin", false, (s, me, r) => s.Login(r));
        Api<DoLoginFacebookRequest>(app, "DoLoginFacebook", false, (s, me, r) => s.LoginFacebook(r));
        Api<DoRegisterRequest>(app, "DoRegister", false, (s, me, r) => s.Register(r));
        Api<GetTranslationsRequest>(app, "GetTranslations", false, (s, me, r) => s.GetTranslations(r));

        // Signed in
        Api<object>(app, "GetConfiguration", true, (s, me, r) => s.GetConfiguration());
        Api<GetSportCentersRequest>(app, "GetSportCenters", true, (s, me, r) => s.GetSportCenters(r));
        Api<DoCreateMatchRequest>(app, "DoCreaMatch", true, (s, me, r) => s.CreateMatch(me, r));
        Api<GetMatchByIdRequest>(app, "GetMatchById", true, (s, me, r) => s.GetMatch(me, r));
        Api<GetMatchStatusByIdRequest>(app, "GetMatchStatusById", true, (s, me, r) => s.GetMatchStatus(r));
        Api<ChangeMatchStatusRequest>(app, "ChangeMatchRecordingStatus", true, (s, me, r) => s.ChangeMatchStatus(me, r));
        Api<GetMatchesToJoinRequest>(app, "GetMatchesToJoin", true, (s, me, r) => s.GetMatchesToJoin(me, r));
        Api<SetUserJoinMatchRequest>(app, "SetUserJoinMatch", true, (s, me, r) => s.JoinMatch(me, r));
        Api<GetSuggestedPlayersRequest>(app, "GetSuggestedPlayers", true, (s, me, r) => s.GetSuggestedPlayers(me, r));
        Api<InviteMatchPlayersRequest>(app, "InviteMatchPlayers", true, (s, me, r) => s.InvitePlayers(me, r));
        Api<SetUserMatchInvitationStatusRequest>(app, "SetUserMatchInvitationStatus", true, (s, me, r) => s.SetInvitationStatus(me, r));
        Api<SetUserMatchTeamRequest>(app, "SetUserMatchTeam", true, (s, me, r) => s.SetTeam(me, r));
        Api<BindPlayerWristbandRequest>(app, "BindPlayerWristband", true, (s, me, r) => s.BindWristband(me, r));
        Api<GetUserNotificationsRequest>(app, "GetUserNotifications", true, (s, me, r) => s.GetNotifications(me, r));
        Api<object>(app, "GetUserNotificationsCount", true, (s, me, r) => s.GetNotificationsCount(me));
        Api<SetUserNotificationReadRequest>(app, "SetUserNotificationRead", true, (s, me, r) => s.SetNotificationRead(me, r));
        Api<SetUserFollowRequest>(app, "SetUserFollow", true, (s, me, r) => s.SetFollow(me, r));
        Api<GetHighlightsRequest>(app, "GetHighlights", true, (s, me, r) => s.GetHighlights(me, r));
        Api<object>(app, "GetMatches", true, (s, me, r) => s.GetRecordedMatches(me));
    }

    /// <summary>
    /// Maps one operation. A signed-in one takes the raw token from the Authorization header and
    /// answers 401 when it is missing or unknown; me is then the caller's user id. The request is
    /// read only when one was sent (null otherwise), and every call on the Store runs under its
    /// lock.
    /// </summary>
    private static void Api<T>(WebApplication app, string operation, bool signedIn, Func<Store, double, T, object> answer) =>
        app.MapPost("api/" + operation, async (HttpContext context, Store store) =>
        {
            double me = 0;
            if (signedIn)
            {
                double? user;
                lock (store) user = store.UserOfToken(context.Request.Headers.Authorization);
                if (user == null)
                    return Results.Unauthorized();
                me = user.Value;
            }

            T request = context.Request.HasJsonContentType() ? await context.Request.ReadFromJsonAsync<T>() : default;
            lock (store) return Results.Json(answer(store, me, request));
        });
}
