/*
 * Pairs a user ID with an AffID, an AffName and a URL.
 */
namespace VelviRio.Shared
{
    public class Domain
    {
        public int UserID { get; set; }
        public int AffID { get; set; }
        public string URL { get; set; }
        public string AffName { get; set; }
    }
}
