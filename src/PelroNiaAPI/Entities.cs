using System;
using System.Collections.Generic;

namespace PelroNiaAPI
{
    /// <summary>
    /// The signed-in user; Token is the JWT the backend issued at login.
    /// </summary>
    public class User
    {
        public double? Id { get; set; }
        public string Token { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Logo { get; set; }
        public string Edit_url { get; set; }
        public string Last_lang { get; set; }
    }

    /// <summary>
    /// A player as seen from a match or a search. Invite_status: 0 invited, 1 access requested,
    /// 5 confirmed, 9 cancelled. Team: 0 none, 1, 2. Userfollow: 1 when the caller follows them.
    /// </summary>
    public class Player
    {
        public double? Id { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Logo { get; set; }
        public string Userprofile { get; set; }
        public double? Userfollow { get; set; }
        public double? Invite_status { get; set; }
        public double? Team { get; set; }
        public double? Position { get; set; }
        public double? Has_wristband { get; set; }
    }

    /// <summary>
    /// A match with its players. Status: 0 created, 1 players added, 2 started, 10 recording
    /// requested, 11 recording, 20 stop requested, 21 recording ended, 99 cancelled.
    /// </summary>
    public class Match
    {
        public double? Id { get; set; }
        public double? Id_owner { get; set; }
        public double? Id_centro { get; set; }
        public double? Id_campo { get; set; }
        public double? Status { get; set; }
        public DateTimeOffset? Time_start { get; set; }
        public ICollection<Player> Players { get; set; }
    }

    /// <summary>
    /// A match open to join, as listed for a sport centre.
    /// </summary>
    public class MatchLight
    {
        public double? Id { get; set; }
        public double? Id_centro { get; set; }
        public double? Id_campo { get; set; }
        public DateTimeOffset? Time_start { get; set; }
        public Player Owner { get; set; }
    }

    public class SportCenter
    {
        public double? Id { get; set; }
        public string Nome { get; set; }
        public string Citta { get; set; }
        public double? Coord_lat { get; set; }
        public double? Coord_lng { get; set; }
        public ICollection<SportCenterField> Fields { get; set; }
    }

    public class SportCenterField
    {
        public double? Id { get; set; }
        public string Nome { get; set; }
        public double? Sport_id { get; set; }
    }

    /// <summary>
    /// A sport; Team_players is the number of players per team.
    /// </summary>
    public class Sport
    {
        public double? Id { get; set; }
        public string Nome { get; set; }
        public double? Team_players { get; set; }
    }

    /// <summary>
    /// Tipo: 1 invite, 2 new highlights, 3 match uploaded, 4 follow, 5 access request.
    /// Player is who caused it; MatchInvitation the match it is about, if any.
    /// </summary>
    public class Notification
    {
        public double? Id { get; set; }
        public double? Tipo { get; set; }
        public double? Is_read { get; set; }
        public double? Has_popup { get; set; }
        public double? Totale { get; set; }
        public DateTimeOffset? Ref_time { get; set; }
        public string Ref_url { get; set; }
        public Player Player { get; set; }
        public MatchInvitation MatchInvitation { get; set; }
    }

    public class MatchInvitation
    {
        public double? Id_match { get; set; }
        public double? Id_centro { get; set; }
        public double? Id_campo { get; set; }
        public DateTimeOffset? Time_start { get; set; }
    }

    /// <summary>
    /// Counters: Totale notifications, Matches recorded matches.
    /// </summary>
    public class Notifications
    {
        public double? Totale { get; set; }
        public double? Matches { get; set; }
    }

    /// <summary>
    /// Recording state of a match; Rec_start is when the recording started.
    /// </summary>
    public class MatchStatus
    {
        public DateTimeOffset? Rec_start { get; set; }
    }

    public class Highlight
    {
        public double? Id { get; set; }
        public string Title { get; set; }
        public DateTimeOffset? Date_publish { get; set; }
        public string Url_highlight { get; set; }
        public string Video_url { get; set; }
        public string Thumbnail { get; set; }
    }

    public class RecordedMatch
    {
        public DateTimeOffset? Time_start { get; set; }
        public string Url_match { get; set; }
        public string Thumbnail { get; set; }
    }
}
