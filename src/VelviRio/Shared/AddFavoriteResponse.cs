namespace VelviRio.Shared
{
    /// <summary>
    /// Reply to adding a favourite, carrying the new favourite's id.
    /// </summary>
    public class AddFavoriteResponse : Response
    {
        public int FavoriteID { get; set; }
    }
}
