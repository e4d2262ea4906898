/*
 * Holds a list of clubs that starts empty; unlike the other lists, it is not a Response.
 */
using System.Collections.Generic;

namespace VelviRio.Shared
{
    public class ClubList
    {

        public List<Club> Clubs { get; set; }

        public ClubList()
        {
            Clubs = new List<Club>();
        }
    }
}
