/*
 * Defines the request and response shapes for the backend calls: sign-in and registration,
 * configuration and translations, notifications and following, sport centres, matches, players and
 * highlights. Every response derives from Response, so a caller can check Status and show Message
 * the same way whatever the call. Numbers, ids included, are nullable doubles, so any value left
 * unset is null rather than zero.
 */
using System;
using System.Collections.Generic;

namespace PelroNiaAPI
{
    /// <summary>
    /// Every answer carries Status: 1 done, 0 refused, with the reason in Message.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Nullable, so an answer with no Status reads null, which equals neither 1 nor 0.
        /// </summary>
        public double? Status { get; set; }
        public string Message { get; set; }
    }

    // Sign-in and registration

    public class DoLoginRequest
    {
        public string Email { get; set; }
        public string Pword { get; set; }
    }

    public class DoLoginFacebookRequest
    {
        public string Input_token { get; set; }
    }

    public class DoRegisterRequest
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string Pword { get; set; }
    }

    public class DoLoginResponse : Response
    {
        /// <summary>
        /// Register hands this User to ConfigService.SetUser before signing in.
        /// </summary>
        public User User { get; set; }
    }

    // Configuration

    public class GetConfigurationResponse : Response
    {
        public List<SportCenter> SportCenters { get; set; }
        public List<Sport> Sports { get; set; }
    }

    public class GetTranslationsRequest
    {
        public string Lang { get; set; }
    }

    public class GetTranslationsResponse : Response
    {
        public Dictionary<string, string> Translations { get; set; }
    }

    // Notifications

    public class GetUserNotificationsRequest
    {
        /// <summary>1 marks the returned notifications as read.</summary>
        public double? Mark_as_read { get; set; }
    }

    public class GetUserNotificationsResponse : Response
    {
        public ICollection<Notification> Notifications { get; set; }
    }

    public class GetUserNotificationsCountResponse : Response
    {
        /// <summary>
        /// A single Notifications object rather than a list, sent together with the match given as
        /// ActiveMatch.
        /// </summary>
        public Notifications Notifications { get; set; }
        public Match ActiveMatch { get; set; }
    }

    public class SetUserNotificationReadRequest
    {
        public double? Id_notification { get; set; }
    }

    public class SetUserFollowRequest
    {
        /// <summary>1 follow, 0 unfollow.</summary>
        public double? Azione { get; set; }
        public double? Id_utente { get; set; }
    }

    // Sport centres

    public class GetSportCentersRequest
    {
        public string Search_string { get; set; }
        public double? Search_type { get; set; }
    }

    public class GetSportCentersResponse : Response
    {
        public ICollection<SportCenter> Items { get; set; }
    }

    // Matches

    public class DoCreateMatchRequest
    {
        /// <summary>
        /// Only the field is sent. In the tests the store fills in the centre from it, so field 6
        /// gives centre 2.
        /// </summary>
        public double? Id_campo { get; set; }
        /// <summary>
        /// A DateTimeOffset keeps its offset with the start time. The tests compare its
        /// LocalDateTime with the chosen day plus 20.5 hours.
        /// </summary>
        public DateTimeOffset? Time_start { get; set; }
    }

    public class DoCreateMatchResponse : Response
    {
        public Match Match { get; set; }
    }

    public class GetMatchByIdRequest
    {
        public double? Match_id { get; set; }
    }

    public class GetMatchByIdResponse : Response
    {
        public Match Match { get; set; }
    }

    public class GetMatchStatusByIdRequest
    {
        public double? Match_id { get; set; }
    }

    public class GetMatchStatusByIdResponse : Response
    {
        public MatchStatus MatchStatus { get; set; }
    }

    public class ChangeMatchStatusRequest
    {
        public double? Match_id { get; set; }
        /// <summary>
        /// Values the tests see on a match: 2 once the game starts, 11 while recording, 21 after
        /// recording stops, and 99 once cancelled.
        /// </summary>
        public double? Status { get; set; }
        public double? Coord_lat { get; set; }
        public double? Coord_lng { get; set; }
    }

    public class ChangeMatchStatusResponse : Response
    {
        public Match Match { get; set; }
    }

    public class GetMatchesToJoinRequest
    {
        public double? Search_type { get; set; }
        public double? Id_centro { get; set; }
    }

    public class GetMatchesToJoinResponse : Response
    {
        public ICollection<MatchLight> Matches { get; set; }
    }

    public class SetUserJoinMatchRequest
    {
        /// <summary>
        /// The joining user isn't in the request. The tests' store takes that user as a separate
        /// argument next to this object.
        /// </summary>
        public double? Match_id { get; set; }
    }

    // Players of a match

    public class GetSuggestedPlayersRequest
    {
        public double? Match_id { get; set; }
        public string Search_string { get; set; }
    }

    public class GetSuggestedPlayersResponse : Response
    {
        public ICollection<Player> Items { get; set; }
    }

    public class InviteMatchPlayersRequest
    {
        public double? Match_id { get; set; }
        /// <summary>
        /// User ids of the players to invite. In the tests these are the seed users' ids, such as 1
        /// for Mario.
        /// </summary>
        public ICollection<double> Players { get; set; }
    }

    public class InviteMatchPlayersResponse : Response
    {
    }

    public class SetUserMatchInvitationStatusRequest
    {
        public double? Match_id { get; set; }
        public double? Player_id { get; set; }
        /// <summary>
        /// Values the tests read: 0 right after an invitation, 1 after a request to join, and 5
        /// once accepted.
        /// </summary>
        public double? Status { get; set; }
    }

    public class SetUserMatchTeamRequest
    {
        public double? Match_id { get; set; }
        public double? Player_id { get; set; }
        public double? Team { get; set; }
        public double? Position { get; set; }
    }

    public class BindPlayerWristbandRequest
    {
        public double? Match_id { get; set; }
        /// <summary>
        /// The code as typed or scanned, such as W-17 in the tests. The player is not named in the
        /// request.
        /// </summary>
        public string Wristband_code { get; set; }
    }

    // Highlights and recorded matches

    public class GetHighlightsRequest
    {
        public double? Search_type { get; set; }
    }

    public class GetHighlightsResponse : Response
    {
        public ICollection<Highlight> Highlights { get; set; }
    }

    public class GetMatchesResponse : Response
    {
        public ICollection<RecordedMatch> Matches { get; set; }
    }
}
