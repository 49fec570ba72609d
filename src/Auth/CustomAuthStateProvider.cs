/*
 * Keeps the Blazor client's sign-in state by reading a LoginInfo record from browser local storage
 * and treating any non-empty token as signed in. When signed in, the token's JWT claims become the
 * ClaimsPrincipal, and the token is also written into the shared HttpClient's Authorization
 * header. That header is the shared state: buildAuthenticationState sets it, and
 * GetAuthenticationStateAsync and Logout clear it. Login stores the record and announces the new
 * state, Logout wipes both storage keys and announces anonymous, and GetClient picks the
 * HttpClient by the same token test.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Claims;


namespace PelroNia.Client.Auth;

public class CustomAuthStateProvider : AuthenticationStateProvider, ILoginService
{
    private readonly ILocalStorageService _localStorage;
    private readonly HttpClient? _httpClient;
    private AuthenticationState? _anonymous = new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));

    private static readonly string _tokenkey = "TOKENKEY";
    private static readonly string _tokenkeyFacebook = "TOKENKEYFACEBOOK";
    // The password stays in memory for ReLogin; local storage gets the login without it.
    private string? _pword;



    public CustomAuthStateProvider(ILocalStorageService localStorage, HttpClient httpClient)
    {
        _localStorage = localStorage;
        _httpClient = httpClient;   
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var li = await GetLoginInfo();

        // A missing record or an empty token clears the header and the storage key, so later calls
        // also see the user as signed out.
        if (!tokenStatus(li))
        {
            _httpClient.DefaultRequestHeaders.Authorization = null;
            await _localStorage.RemoveItemAsync(_tokenkey);
            return _anonymous;
        }

        // Rebuilding the state also sets the header again from the stored token, which restores
        // API authorization after a page reload.
        return buildAuthenticationState(li.Token);
    }

    public async Task<PelroNiaAPI.Client> GetClient()
    {
        var li = await GetLoginInfo();

        if (tokenStatus(li))
        {
            return new PelroNiaAPI.Client(_httpClient);
        }

        // When signed out, the API client gets a new HttpClient with no Authorization header.
        return new PelroNiaAPI.Client(new HttpClient());

    }

 

    public async Task Login(LoginInfo loginInfo)
    {
        _pword = loginInfo.Pword;
        // Pword is JsonIgnore, so the stored record holds no password.
        await _localStorage.SetItemAsync(_tokenkey, loginInfo);
        var authstate = buildAuthenticationState(loginInfo.Token);
        NotifyAuthenticationStateChanged(Task.FromResult(authstate));
    }

    public async Task RegisterFacebookToken(string token)
    {
        await _localStorage.SetItemAsync(_tokenkeyFacebook, token);
    }

    public async Task<string?> GetFacebookToken()
    {
        try
        {
            return await _localStorage.GetItemAsync<string>(_tokenkeyFacebook);

        }
        catch (Exception ex)
        {

            return null;
        }
        
    }

    public async Task Logout()
    {      
        _httpClient.DefaultRequestHeaders.Authorization = null;
        _pword = null;

        await _localStorage.RemoveItemAsync(_tokenkey);
        await _localStorage.RemoveItemAsync(_tokenkeyFacebook);
        

        try
        {
            NotifyAuthenticationStateChanged(Task.FromResult(_anonymous));

        }
        catch (Exception ex)
        {

  
        }

    }


    private AuthenticationState buildAuthenticationState(string token)
    {
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token);
        // If the token can't be parsed the claims are null, but the "jwt" authentication type
        // still marks the identity as authenticated.
        return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claimsFromJwt(token), "jwt")));
    }

    private bool tokenStatus(LoginInfo lr)
    {
        try
        {
            // A null record and an empty token both count as signed out, and nothing else about
            // the token is checked.
            if(String.IsNullOrEmpty(lr?.Token))
                return false;   
            

            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
        
    }

    private IEnumerable<Claim>? claimsFromJwt(string token)
    {
        try
        {
            if (String.IsNullOrEmpty(token))
                return null;

            // ReadJwtToken only parses the token and does not validate it. A malformed token
            // throws, and the catch turns that into null.
            return new JwtSecurityTokenHandler().ReadJwtToken(token).Claims;

        }
        catch
        {
            return null;
        }
    }

    private async Task<LoginInfo?> GetLoginInfo()
    {

        try
        {
            // A read or deserialization failure gives null, which callers treat as signed out.
            return await _localStorage.GetItemAsync<LoginInfo>(_tokenkey);
        }
        catch (Exception ex)
        {
        }

        return null;
    }

    public async Task<LoginInfo?> GetLogin()
    {
        var li = await GetLoginInfo();

        if (tokenStatus(li))
        {
            // The stored copy never holds a password, so it is filled from memory here. It is null
            // after a reload or Logout.
            li.Pword = _pword;
            return li;
        }

        return null;

    }



}
