/*
 * Keeps a local SQLite store of two record kinds: events the user has selected, and watched events
 * with a club, a schedule and a notification flag. One lazily created instance opens a single
 * Database over a file in the personal folder, and every method reads or writes through it. Adding
 * or saving looks a row up by EventID first, so an existing ID gets no second insert, and the
 * delete methods swallow any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace VelviRio.Shared
{
    internal class MyEvents
    {
        private readonly Database _db;

        private static MyEvents _instance;

        public static MyEvents Instance
        {
            get
            {
                // The instance is built on first access, which is also when the database file is
                // opened.
                return _instance ?? (_instance = new MyEvents());
            }
        }

        private MyEvents()
        {
            var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "participant2.db");

            _db = new Database(path);
        }

        public void AddSelectedEvent(int id, string name)
        {
            // If the ID is already stored, nothing changes, not even the stored name.
            SelectedEvent selected = GetSelectedEvent(id);

            if (selected == null)
            {
                selected = new SelectedEvent()
                {
                    EventID = id,
                    EventName = name
                };

                _db.Insert(selected);
            }
        }

        public void ClearSelectedEvents()
        {
            try
            {
                _db.Execute("delete from SelectedEvent");
            }
            catch (Exception)
            {
            }
        }

        public void RemoveSelectedEvent(int id)
        {
            // When no row has this ID, ev is null, and whatever the delete then raises is
            // swallowed.
            SelectedEvent ev = GetSelectedEvent(id);

            try
            {
                _db.Delete(ev);
            }
            catch (Exception)
            {
            }
        }


        public SortedDictionary<int, SelectedEvent> GetSelectedEvents(SortedDictionary<int, SelectedEvent> dictionary = null)
        {
            // A caller may pass a dictionary to fill. Add throws if it already holds one of the
            // stored IDs, for example 5.
            var selectedEvents = dictionary ?? new SortedDictionary<int, SelectedEvent>();

            var result = _db.Table<SelectedEvent>()
                .OrderBy(x => x.EventName);

            // The query is ordered by name, but the SortedDictionary orders its keys by EventID,
            // so name order is lost.
            foreach (SelectedEvent selected in result)
            {
                selectedEvents.Add(selected.EventID, selected);
            }

            return selectedEvents;
        }

        public List<SelectedEvent> GetSelectedEventsAsList()
        {
            // Unlike GetSelectedEvents, this keeps the name order.
            return new List<SelectedEvent>(_db.Table<SelectedEvent>()
                .OrderBy(x => x.EventName));
        }

        public SelectedEvent GetSelectedEvent(int eventID)
        {
            return _db.Table<SelectedEvent>().Where(s => s.EventID == eventID).FirstOrDefault();
        }


        public List<WatchedEvent> GetEvents()
        {
            var result = _db.Table<WatchedEvent>()
                .OrderBy(x => x.Schedule);

            // Either branch returns the rows in Schedule order, and with no rows the list is
            // empty.
            if (!result.Any())
            {
                return result.ToList();
            }

            return new List<WatchedEvent>(result);
        }

        public bool VerifyEvent(int eventID)
        {
            var result = _db.Table<WatchedEvent>().Where(x => x.EventID == eventID);

            // True when at least one row has this EventID.
            if (!result.Any())
            {
                return false;
            }

            return true;
        }

        public void Delete(int eventID)
        {
            WatchedEvent ev = GetEvent(eventID);

            try
            {
                _db.Delete(ev);
            }
            catch (Exception)
            {
            }
        }

        public void SaveEvent(WatchedEvent evnt)
        {
            WatchedEvent ev = GetEvent(evnt.EventID);

            if(ev == null)
            {
                // A new row copies all six fields from the argument.
                ev = new WatchedEvent()
                {
                    EventID = evnt.EventID,
                    EventName = evnt.EventName,
                    ClubID = evnt.ClubID,
                    Club = evnt.Club,
                    HasNotifications = evnt.HasNotifications,
                    Schedule = evnt.Schedule
                };

            _db.Insert(ev);

            }
            else
            {
                // An existing row keeps its stored ClubID and Club, and only these three fields
                // are overwritten.
                ev.EventName = evnt.EventName;
                ev.HasNotifications = evnt.HasNotifications;
                ev.Schedule = evnt.Schedule;

                _db.Update(ev);
            }
        }

        public WatchedEvent GetEvent(int eventID)
        {
            return _db.Table<WatchedEvent>().Where(s => s.EventID == eventID).FirstOrDefault();
        }
    }
}
