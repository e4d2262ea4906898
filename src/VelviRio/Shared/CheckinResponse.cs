namespace VelviRio.Shared
{
    /// <summary>
    /// Reply to an automatic check-in: how many ticket lines were checked in.
    /// </summary>
    public class CheckinResponse : Response
    {
        public int CheckinCount { get; set; }
    }
}
