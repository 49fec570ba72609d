// Part of the stand-in for the app's host and backend: the JWT that sign-in answers carry as
// User.Token.
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace PelroNiaServer;

/// <summary>
/// The client reads the claims without checking them (CustomAuthStateProvider): the identity's
/// name is ClaimTypes.Name, the user id ClaimTypes.NameIdentifier. The stand-in knows the tokens
/// it issued from the Store, so the signature only has to be there.
/// </summary>
public static class Jwt
{
    private static readonly SigningCredentials Credentials =
        new(new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32)), SecurityAlgorithms.HmacSha256);

    public static string Issue(double userId, string name)
    {
        var claims = new[]
        {
            new Claim(ClaimTypes.NameIdentifier, userId.ToString(CultureInfo.InvariantCulture)),
            new Claim(ClaimTypes.Name, name),
            new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()),
        };
        var token = new JwtSecurityToken("PelroNiaServer", "PelroNia", claims,
            expires: DateTime.UtcNow.AddDays(30), signingCredentials: Credentials);
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
