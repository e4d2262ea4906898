/*
 * Each method builds a query path through PathManager and sends it with a WsConnect that expects a
 * given root element. It passes the reply to ParticipantService.VerifyAndParseWebResponse, then
 * reads the XML into Club, Event, EventDetail, OrderDetail or Settlement objects. A failed
 * transport is reported as CouldNotConnect, and any exception while reading the XML as
 * ParserFailure. A list reply with no entries is reported as NoResults. The class keeps no state
 * besides its single instance, so the calls can be made in any order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppService;
using FensazoApp.Shared;

namespace VelviRio.Shared
{
    /// <summary>
    /// Wraps the web service calls for the signed-in organisation's clubs, events, orders and
    /// settlements. Each call turns the XML reply into a result object with IsSuccess and an Error
    /// mode.
    /// </summary>
    public class ClubService
    {
        private static ClubService _service;

        /// <summary>
        /// Created on the first read and returned on every later one; the private constructor
        /// leaves this as the only way to get an instance.
        /// </summary>
        public static ClubService Instance
        {
            get
            {
                return _service ?? (_service = new ClubService());
            }
        }

        private ClubService()
        {
        }

        /// <summary>
        /// Reads each Club element's id, name, parent id and currency. A missing element makes
        /// .Value throw, which fails the whole list as ParserFailure instead of skipping that club.
        /// </summary>
        public async Task<Response<List<Club>>> LoadClubs()
        {
            var query = PathManager.PrepareQuery("clubs");
            var connect = new WsConnect("ClubList");
            var response = await connect.MakeAsyncRequest(query);
            var result = new Response<List<Club>>();

            // Runs before the IsSuccess check below, so it sees every reply, failed or not; every
            // call in this class passes false as the third argument.
            ParticipantService.VerifyAndParseWebResponse(response, result, false);

            // Whatever ErrorMode WsConnect gave (Timeout, ParserFailure, NoResults and so on), the
            // result carries CouldNotConnect with an empty message from here on.
            if (!response.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {
                result.Value = response.ResponseXml.Root.Element("Clubs").Elements("Club").Select(c => new Club
                {
                    ClubID = c.Element("ClubID").Value.ToInt(),
                    ClubName = c.Element("ClubName").Value,
                    ParentID = c.Element("ParentID").Value.ToInt(),
                    Currency = c.Element("Currency").NodeValueOrDefault().ToCurrency()
                }).ToList();

                // Zero Club elements give an empty list, reported as NoResults; a missing Clubs
                // element instead throws and ends as ParserFailure.
                if (result.Value.Count == 0)
                {
                    result.IsSuccess = false;
                    result.Error = new Error("", ErrorMode.NoResults);
                }
            }
            catch (System.Exception ex)
            {
                result.IsSuccess = false;
                result.Error = new Error(ex.Message, ErrorMode.ParserFailure);
            }

            return result;
        }

        /// <summary>
        /// accessControl asks for the events with access control only; dateRange is the position
        /// of the date choice (0 upcoming, 1 past, 2 all).
        /// </summary>
        public async Task<Response<List<Event>>> LoadEvents(int clubID, bool accessControl, int dateRange, string search)
        {
            // The flag is written as lowercase true or false, and search is escaped, with null
            // counting as empty. A search of "A&B" goes out as "A%26B", so it cannot start a new
            // parameter.
            var query = PathManager.PrepareQuery(string.Format("events?clubID={0}&accessControl={1}&dateRange={2}&search={3}", clubID, accessControl ? "true" : "false", dateRange, System.Uri.EscapeDataString(search ?? string.Empty)));
            var connect = new WsConnect("EventList");
            var response = await connect.MakeAsyncRequest(query);
            var result = new Response<List<Event>>();

            ParticipantService.VerifyAndParseWebResponse(response, result, false);

            if (!response.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {
                // Each flag is true only for the exact text "true"; "True" or "1" reads as false.
                result.Value = response.ResponseXml.Root.Element("Events").Elements("Event").Select(c => new Event
                {
                    ID = c.Element("ID").Value.ToInt(),
                    Name = c.Element("Name").Value,
                    Location = c.Element("Location").Value,
                    Schedule = c.Element("Schedule").Value.ToDateTime(),
                    ScheduleAsString = c.Element("Schedule").Value.ToDateTime(),
                    Registered = c.Element("Registered").Value == "true",
                    RegisterCount = c.Element("RegisterCount").Value.ToInt(),
                    IsFavorite = c.Element("IsFavorite").Value == "true",
                    IsAccessControlled = c.Element("IsAccessControlled").Value == "true",
                    Active = c.Element("Active").Value == "true",
                    Published = c.Element("Published").Value == "true"
                }).ToList();

                // An empty list is reported as NoResults, so the screen can show its no-hits view.
                if (result.Value.Count == 0)
                {
                    result.IsSuccess = false;
                    result.Error = new Error("", ErrorMode.NoResults);
                }
            }
            catch (System.Exception ex)
            {
                result.IsSuccess = false;
                result.Error = new Error(ex.Message, ErrorMode.ParserFailure);
            }

            return result;
        }

        /// <summary>
        /// Reads one event's detail for this device. On success the result is a new EventDetail
        /// built from the root element with IsSuccess set to true, so nothing
        /// VerifyAndParseWebResponse set on the first object carries over.
        /// </summary>
        public async Task<EventDetail> GetEventDetail(int eventID, string deviceID)
        {
            var query = PathManager.PrepareQuery(string.Format("eventdetail?eventID={0}&deviceID={1}", eventID, deviceID));
            var connect = new WsConnect("EventDetail");
            var response = await connect.MakeAsyncRequest(query);
            var result = new EventDetail();

            ParticipantService.VerifyAndParseWebResponse(response, result, false);

            if (!response.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {
                var c = response.ResponseXml.Root;
                // The assignment happens only after every field has been read. If one throws,
                // result is still the first object, and the catch marks that one as failed.
                result = new EventDetail
                {
                    ID = c.Element("ID").Value.ToInt(),
                    FavoriteID = c.Element("FavoriteID").Value.ToInt(),
                    Name = c.Element("Name").Value,
                    Location = c.Element("Location").Value,
                    Schedule = c.Element("Schedule").Value.ToDateTime(),
                    Enddate = c.Element("Enddate").Value.ToDateTime(),
                    Deadline = c.Element("Deadline").Value.ToDateTime(),
                    Description = c.Element("Description").Value,
                    Currency = c.Element("Currency").NodeValueOrDefault().ToCurrency(),
                    Active = c.Element("Active").Value == "true",
                    Published = c.Element("Published").Value == "true",
                    ParticipantCount = c.Element("ParticipantCount").Value.ToInt(),
                    MaxParticipants = c.Element("MaxParticipants").Value.ToInt(),
                    TotalSum = c.Element("TotalSum").Value.ToDecimal(),
                    PushDaily = c.Element("PushDaily").Value == "true",
                    PushRealtime = c.Element("PushRealtime").Value == "true",
                    HasAccessControl = c.Element("HasAccessControl").Value == "true",
                    CheckinCount = c.Element("CheckinCount").Value.ToInt(),
                    CanCheckinCount = c.Element("CanCheckinCount").Value.ToInt(),
                    IsSuccess = true
                };
            }
            catch (System.Exception ex)
            {
                result.IsSuccess = false;
                result.Error = new Error(ex.Message, ErrorMode.ParserFailure);
            }

            return result;
        }

        /// <summary>
        /// Reads the club's latest orders into an OrderDetailList; an empty Orders element gives
        /// NoResults, and a missing one gives ParserFailure.
        /// </summary>
        public async Task<OrderDetailList> LatestOrders(int clubID)
        {
            var query = PathManager.PrepareQuery(string.Format("latestorders?clubID={0}", clubID));
            var connect = new WsConnect("OrderList");
            var response = await connect.MakeAsyncRequest(query);
            var result = new OrderDetailList();

            ParticipantService.VerifyAndParseWebResponse(response, result, false);

            if (!response.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {
                // Each Order supplies both OrderID and OrderDetailID, and its own Currency, which
                // the order rows use when formatting the pay date and sum.
                result.Orders = response.ResponseXml.Root.Element("Orders").Elements("Order").Select(c => new OrderDetail
                {
                    OrderID = c.Element("OrderID").Value.ToInt(),
                    OrderDetailID = c.Element("OrderDetailID").Value.ToInt(),
                    EventID = c.Element("EventID").Value.ToInt(),
                    EventName = c.Element("EventName").Value,
                    PayDate = c.Element("PayDate").Value.ToDateTime(),
                    Currency = c.Element("Currency").NodeValueOrDefault().ToCurrency(),
                    Sum = c.Element("Sum").Value.ToDecimal(),
                    ParticipantName = c.Element("ParticipantName").Value,
                    ParticipantEmail = c.Element("ParticipantEmail").Value
                }).ToList();

                // Checked only after the whole list is read, so a single bad order fails the call
                // through the catch instead.
                if (result.Orders.Count == 0)
                {
                    result.IsSuccess = false;
                    result.Error = new Error("", ErrorMode.NoResults);
                }
            }
            catch (System.Exception ex)
            {
                result.IsSuccess = false;
                result.Error = new Error(ex.Message, ErrorMode.ParserFailure);
            }

            return result;
        }

        /// <summary>
        /// Reads the club's settlements; the flow matches LatestOrders, with the list kept in
        /// Settlements.
        /// </summary>
        public async Task<SettlementList> LatestSettlements(int clubID)
        {
            var query = PathManager.PrepareQuery(string.Format("settlements?clubID={0}", clubID));
            var connect = new WsConnect("SettlementList");
            var response = await connect.MakeAsyncRequest(query);
            var result = new SettlementList();

            ParticipantService.VerifyAndParseWebResponse(response, result, false);

            if (!response.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {
                // Date goes through ToDateTime, and Gross and Net through ToDecimal; Reference and
                // Account stay as text.
                result.Settlements = response.ResponseXml.Root.Element("Settlements").Elements("Settlement").Select(c => new Settlement
                {
                    Date = c.Element("Date").Value.ToDateTime(),
                    Reference = c.Element("Reference").Value,
                    Gross = c.Element("Gross").Value.ToDecimal(),
                    Net = c.Element("Net").Value.ToDecimal(),
                    Account = c.Element("Account").Value
                }).ToList();

                if (result.Settlements.Count == 0)
                {
                    result.IsSuccess = false;
                    result.Error = new Error("", ErrorMode.NoResults);
                }
            }
            catch (System.Exception ex)
            {
                result.IsSuccess = false;
                result.Error = new Error(ex.Message, ErrorMode.ParserFailure);
            }

            return result;
        }
    }
}
