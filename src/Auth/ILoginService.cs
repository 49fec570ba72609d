namespace PelroNia.Client.Auth;

/// <summary>
/// Sign-in state of the app: the stored login, the Facebook token and a backend client that
/// carries the stored token. CustomAuthStateProvider implements it.
/// </summary>
public interface ILoginService
{
    Task<PelroNiaAPI.Client> GetClient();

    Task Login(LoginInfo loginInfo);

    Task Logout();

    Task RegisterFacebookToken(string token);

    Task<string?> GetFacebookToken();

    Task<LoginInfo?> GetLogin();
}
