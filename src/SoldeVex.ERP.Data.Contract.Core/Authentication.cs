namespace SoldeVex.ERP.Data.Contract.Core
{
    /// <summary>
    /// The user that Login found, and the session token it issued.
    /// </summary>
    public class V_Authentication
    {
        public string UserID { get; set; }

        public string FullName { get; set; }

        public string Landscape { get; set; }

        public string Token { get; set; }
    }

    /// <summary>
    /// What a session holds for its token.
    /// </summary>
    public class SessionDataContract
    {
        public string UserID { get; set; }

        public string FullName { get; set; }

        public string Landscape { get; set; }
    }
}
