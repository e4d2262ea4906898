/*
 * A response that carries a list of Domain entries, created empty rather than null.
 */
using System.Collections.Generic;

namespace VelviRio.Shared
{
    public class DomainList : Response
    {
        public List<Domain> Domains { get; set; }

        public DomainList()
        {
            Domains = new List<Domain>();
        }
    }
}
