/*
 * A response that holds order lines; Orders is not initialised and starts null.
 */
using System.Collections.Generic;

namespace VelviRio.Shared
{
    public class OrderDetailList : Response
    {

        public List<OrderDetail> Orders { get; set; }
    }
}
