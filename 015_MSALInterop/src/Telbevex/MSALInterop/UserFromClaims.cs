using Newtonsoft.Json.Linq;

namespace Telbevex.MSALInterop
{
    /// <summary>
    /// The signed-in user as the B2C token's claims describe them. The token is only read here,
    /// not validated: the API validates it on every call.
    /// </summary>
    public class UserFromClaims
    {
        public string email_str { get; set; }
        public string display_name { get; set; }
        public string given_name { get; set; }
        public string family_name { get; set; }
        public string iss { get; set; }
        public string oid { get; set; }

        public UserFromClaims(string accessToken)
        {
            JObject claims = Helpers.ParseIdToken(accessToken);
            // B2C puts the sign-in addresses in "emails"; other flows send a single "email".
            email_str = (string)claims["email"] ?? (string)claims["emails"]?.First;
            display_name = (string)claims["name"];
            given_name = (string)claims["given_name"];
            family_name = (string)claims["family_name"];
            iss = (string)claims["iss"];
            oid = (string)claims["oid"] ?? (string)claims["sub"];
        }

        public override string ToString()
        {
            return $"{display_name} <{email_str}> (given: {given_name}, family: {family_name}, oid: {oid}, iss: {iss})";
        }
    }
}
