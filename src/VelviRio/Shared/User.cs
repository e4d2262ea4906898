/*
 * A response describing a user, with a token, user ID, club count, full name, club and currency.
 */
namespace VelviRio.Shared
{
    public class User : Response
    {

        public string Token { get; set; }
        public int UserID { get; set; }
        public int ClubCount { get; set; }
        public string FullName { get; set; }
        public Club Club { get; set; }

        public Currency Currency { get; set; }
    }
}
