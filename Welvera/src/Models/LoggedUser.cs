namespace Welvera.Models
{
    /// <summary>
    /// The signed-in user as LOGIN, SIGNUP and ACCESS_TOKEN report it.
    /// </summary>
    public class LoggedUser
    {
        public long id { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public string status { get; set; }
        public string accountType { get; set; }
        public string albumPlaceholder { get; set; }
        public string code { get; set; }
        public string accessToken { get; set; }
        public long resetLocalDb { get; set; }

        public LoggedUser()
        {
        }

        public LoggedUser(LoggedUser other)
        {
            id = other.id;
            username = other.username;
            email = other.email;
            status = other.status;
            accountType = other.accountType;
            albumPlaceholder = other.albumPlaceholder;
            code = other.code;
            accessToken = other.accessToken;
            resetLocalDb = other.resetLocalDb;
        }
    }
}
