/*
 * A subclass of EventDetail that adds no members and holds exactly the same data.
 */
namespace VelviRio.Shared
{
    public class EventDetailModel : EventDetail
    {
    }
}
