/*
 * Describes a club with its parent ID and currency; the name starts empty rather than null.
 */
namespace VelviRio.Shared
{
    public class Club
    {

        public int ClubID { get; set; }
        public string ClubName { get; set; }
        public int ParentID { get; set; }
        public Currency Currency { get; set; }

        public Club()
        {
            ClubName = string.Empty;
        }
    }
}
