/*
 * A response that holds settlements; the list is not initialised and starts null.
 */
using System.Collections.Generic;

namespace VelviRio.Shared
{
    public class SettlementList : Response
    {

        public List<Settlement> Settlements { get; set; }
    }
}
