/*
 * A response that carries a list of favorite events, created empty rather than null.
 */
using System.Collections.Generic;

namespace VelviRio.Shared
{
    public class FavoriteEventList : Response
    {

        public List<FavoriteEvent> Events { get; set; }

        public FavoriteEventList()
        {
            Events = new List<FavoriteEvent>();
        }
    }
}
