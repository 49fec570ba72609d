/*
 * Integer-backed enums for notification types, player teams, match states and invite states; every
 * member has an explicit number, so reordering or inserting members leaves existing numbers
 * unchanged.
 */
namespace PelroNia.Client.Model;

public class States
{

    public enum TipoNotifica
    {
        Invito = 1,
        NuoviHighlights = 2,
        PartiteCaricate = 3,
        Follow = 4,
        RichiestaAccesso = 5,
    }

    public enum PlayerTeam
    {
        NessunTeam = 0,
        Team1 = 1,
        Team2 = 2,
    }


    /// <summary>
    /// The numbers are grouped rather than contiguous (0-2, 10-11, 20-21, 99), so casting an int
    /// such as 5 to this enum yields a value that matches no named member.
    /// </summary>
    public enum StatoPartita
    {
        Creata = 0,
        PlayersAggiunti = 1,
        Avviata = 2,
        RichiestaRegistrazione = 10,
        InRegistrazione = 11,
        RichiestaTerminaRegistrazione = 20,
        RegistrazioneTerminata = 21,
        Annullata = 99
    }

    public enum StatoInvito
    {
        InvitoOwner = 0,
        RichiestaAccesso = 1,
        InvitoConfermato = 5,
        InvitoCancellato = 9,
    }
}
