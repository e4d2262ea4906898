/*
 * A response that also returns an integer device ID.
 */
namespace VelviRio.Shared
{
    public class NotificationResponse : Response
    {
        public int DeviceID { get; set; }
    }
}
