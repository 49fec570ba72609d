namespace PelroNia.Shared.Model
{
    /// <summary>
    /// Body of the host's user/getfacebookjwt call: the access token Facebook handed back.
    /// </summary>
    public class FacebookAuthRequest
    {
        public string AccessToken { get; set; }
    }
}
