/*
 * Holds one signed-in user's token, email, id and details, built from a login request and response
 * and serialized into local storage without the password.
 */
using System.Text.Json.Serialization;
using PelroNiaAPI;

namespace PelroNia.Client.Auth;

public class LoginInfo
{


    public LoginInfo() { }

    /// <summary>
    /// A null response or user leaves Token, Id and UserDetails null.
    /// </summary>
    public LoginInfo(DoLoginRequest request, DoLoginResponse r)
    {
        Token = r?.User?.Token;
        User = request.Email;
        Pword = request.Pword;
        Id = r?.User?.Id;
        UserDetails = r?.User;
    }

    public string? Token { get; set; }
    // Kept out of local storage: the password stays in memory only.
    [JsonIgnore]
    public string? Pword { get; set; }
    public string? User { get; set; }
    public double? Id { get; set; }
    public User? UserDetails { get; set; }



    internal DoLoginRequest GetLoginRequest()
    {
        // Pword is null after deserialization unless it was filled in again.
        return new DoLoginRequest() { Pword = Pword, Email = User };
    }
}
