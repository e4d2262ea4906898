/*
 * A local SQLite connection that creates the tables for watched and selected events when it is
 * constructed. Each table is keyed by event ID.
 */
using System;
using SQLite;

namespace VelviRio.Shared
{
    public class Database : SQLiteConnection
    {

        public Database(string path) : base(path)
        {
            CreateTable<WatchedEvent>();
            CreateTable<SelectedEvent>();
        }
    }

    public class WatchedEvent
    {
        /// <summary>
        /// EventID is the primary key, so two rows with the same event ID cannot both be inserted.
        /// </summary>
        [PrimaryKey]
        public int EventID { get; set; }
        public string EventName { get; set; }
        public int ClubID { get; set; }
        public string Club { get; set; }
        public DateTime Schedule { get; set; }
        public bool HasNotifications { get; set; }
    }

    public class SelectedEvent
    {
        [PrimaryKey]
        public int EventID { get; set; }
        public string EventName { get; set; }
    }
}
