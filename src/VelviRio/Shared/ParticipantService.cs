/*
 * Wraps server calls in async methods. Each method builds a query string with
 * PathManager.PrepareQuery, sends it through a WsConnect named after the expected reply root, and
 * copies the transport outcome into a fresh result object with VerifyAndParseWebResponse. It then
 * reads the XML reply with LINQ to XML. Most read methods keep one order: leave with
 * CouldNotConnect when the request failed, parse inside a try block, set IsSuccess only after
 * parsing, then downgrade to NoResults when nothing useful came back. A thrown parse exception
 * becomes NoResults or ParserFailure. The only state kept is the shared instance, and login passes
 * the received token to PathManager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using AppService;
using FensazoApp.Shared;

namespace VelviRio.Shared
{
    /// <summary>
    /// The constructor is private, so callers reach the instance methods through Instance;
    /// VerifyAndParseWebResponse is static and needs no instance.
    /// </summary>
    public class ParticipantService
    {
        /// <summary>
        /// Holds the shared instance; it stays null until Instance is first read.
        /// </summary>
        private static ParticipantService _service;

        public static ParticipantService Instance
        {
            get
            {
                // Creates the instance on the first read and returns that same object on every
                // later read.
                return _service ?? (_service = new ParticipantService());
            }
        }



        private ParticipantService()
        {
        }



        /// <summary>
        /// Signs a user in for the given affID and returns a User whose IsSuccess and Error
        /// describe the outcome; a non-empty Token is what marks a good login.
        /// </summary>
        public async Task<User> AuthenticateUser(string username, string password, int affID)
        {
            // The password is encrypted before sending. The username and the ciphertext are both
            // URI-escaped, so characters such as '&', '=' or '+' in them cannot split or change
            // the query parameters.
            var encrypted = new AppService.code.Crypto().EncryptString(password);
            var query = PathManager.PrepareQuery(string.Format("Authenticate_affid?username={0}&password={1}&affid={2}", System.Uri.EscapeDataString(username), System.Uri.EscapeDataString(encrypted), affID));
            // The name given to WsConnect matches the root element read from the reply below.
            var connect = new WsConnect("User");
            var response = await connect.MakeAsyncRequest(query);
            var result = new User();


            // On the early return below, this copy supplies IsSuccess while Error is overwritten;
            // on the parse path, result is replaced by a newly built User.
            VerifyAndParseWebResponse(response, result, false);

            if (!response.IsSuccess)
            {
                // A failed request whose error mode is NoResults keeps that mode. Any other
                // failure is reported as CouldNotConnect, so callers can tell an empty reply from
                // other failures.
                if (response.Error.ErrorMode == ErrorMode.NoResults)
                {
                    result.Error = new Error("",ErrorMode.NoResults);
                }
                else
                {
                    result.Error = new Error("", ErrorMode.CouldNotConnect);
                }
                return result;
            }

            try
            {
                // Takes the first top-level User element. Every field is read with .Value, so a
                // missing child element throws and lands in the catch below. Numbers go through
                // ToInt and the club currency through ToCurrency.
                result = (from c in response.ResponseXml.Elements("User")
                         select new User()
                         {
                             Token = c.Element("Token").Value,
                             FullName = c.Element("FullName").Value,
                             ClubCount = c.Element("ClubCount").Value.ToInt(),
                             UserID = c.Element("UserID").Value.ToInt(),
                             Club = new Club()
                                 {
                                     ClubID = c.Element("ClubID").Value.ToInt(),
                                     ClubName = c.Element("ClubName").Value,
                                     Currency = c.Element("ClubCurrency").Value.ToCurrency()
                                 }
                         }).FirstOrDefault();

                // SetToken is called only for a non-empty token, so a reply without one makes no
                // SetToken call.
                if (result != null && !string.IsNullOrEmpty(result.Token))
                {
                    PathManager.SetToken(result.Token);
                }

                // The user's Currency is taken from the club only when a club with a positive ID
                // was read; with ClubID 0 it keeps its default.
                if (result.Club != null&& result.Club.ClubID > 0)
                {
                    result.Currency = result.Club.Currency;
                }
                // Success is set first and then withdrawn when the token is empty, so a
                // well-formed reply without a token counts as NoResults rather than as a login.
                result.IsSuccess = true;

                if (string.IsNullOrEmpty(result.Token))
                {
                    result.IsSuccess = false;
                    result.Error = new Error("",ErrorMode.NoResults);
                }
            }
            catch (System.Exception )
            {
                // A parse exception is reported as NoResults, the same mode as an empty reply.
                result.IsSuccess = false;
                result.Error = new Error("", ErrorMode.NoResults);
            }

            
            return result;
        }



        /// <summary>
        /// Lists the domains the given credentials belong to, without an affiliate ID, and returns
        /// them in a DomainList.
        /// </summary>
        public async Task<DomainList> AuthenticateUserDomains(string username, string password)
        {
            // Uses the same encryption and escaping as AuthenticateUser.
            var crypto = new AppService.code.Crypto();
            var encrypted = crypto.EncryptString(password);
            var query = PathManager.PrepareQuery(string.Format("authenticate_domain?username={0}&password={1}", System.Uri.EscapeDataString(username), System.Uri.EscapeDataString(encrypted)));
            var connect = new WsConnect("DomainList");
            var response = await connect.MakeAsyncRequest(query);
            var result = new DomainList();


            VerifyAndParseWebResponse(response, result, false);

            // Unlike AuthenticateUser, every failed request is reported as CouldNotConnect,
            // whatever mode the response error carried.
            if (!response.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {
                // Reads the Domains element under the document root. If it is missing, domains is
                // null and the query below throws, ending in NoResults.
                var domains = response.ResponseXml.Root.Element("Domains");
                result.Domains = (from c in domains.Elements("Domain")
                                  select new Domain
                                  {
                                      // Each Domain maps ID to AffID and Name to AffName; any
                                      // missing child element throws.
                                      AffID = c.Element("ID").Value.ToInt(),
                                      AffName = c.Element("Name").Value,
                                      UserID = c.Element("UserID").Value.ToInt(),
                                      URL = c.Element("URL").Value
                                  }).ToList();


                result.IsSuccess = true;

                // An empty Domains element parses to an empty list, which is treated as NoResults
                // rather than success.
                if (result.Domains == null || result.Domains.Count == 0)
                {
                    result.IsSuccess = false;
                    result.Error = new Error("", ErrorMode.NoResults);
                }
            }
            catch (System.Exception)
            {
                result.IsSuccess = false;
                result.Error = new Error("", ErrorMode.NoResults);
            }


            return result;
        }



        /// <summary>
        /// Checks one order detail in or out for the given events and reports success only when the
        /// server confirms that exact detail.
        /// </summary>
        public async Task<Response> ChangeSingleEntryStatus(int detailID, bool enter,string eventIDs)
        {
            // Passing 0 as the order ID targets the single detail; CreateEnterRequest turns enter
            // into the action value.
            var query = CreateEnterRequest(0, detailID, enter,eventIDs);
            var connect = new WsConnect("CheckinOutResponse");
            var response = await connect.MakeAsyncRequest(query);

            var result = new Response();

            VerifyAndParseWebResponse(response, result,false);

            // A failed request is reported as CouldNotConnect before any parsing.
            if (!response.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            // After a good request the result starts as failed, so only the confirmation check
            // below can mark success.
            result.IsSuccess = false;
            
            try
            {

                // CheckedOrders is read as a comma-separated list of IDs, and only its first entry
                // is compared. For example, with detailID 57 a reply of "57,60" succeeds while
                // "60,57" does not. A missing CheckinOutResponse or CheckedOrders element throws
                // and ends as failure.
                var data = response.ResponseXml.Element("CheckinOutResponse").Element("CheckedOrders").Value.Split(',').Select(c=>c.ToInt()).ToList();
                if (data!=null && data.FirstOrDefault() == detailID)
                {
                    result.IsSuccess = true;
                }

            }
            catch (System.Exception)
            {
                result.IsSuccess = false;
            }

            // Every unconfirmed outcome, whether a mismatch or a parse exception, is reported as
            // NoResults.
            if (!result.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.NoResults);
            }

            return result;
        }

        /// <summary>
        /// Checks in or out all details of an order in one call. The server's answer is written
        /// back into the passed BarcodeResult, changing its details and order status in place.
        /// </summary>
        public async Task<Response> ChangeMultiEntryStatus(BarcodeResult order, bool enter, string eventIDs)
        {
            // Passing the order's ID with 0 as the detail ID targets the whole order.
            var query = CreateEnterRequest(order.OrderID, 0, enter, eventIDs);
            var connect = new WsConnect("CheckinOutResponse");
            var response = await connect.MakeAsyncRequest(query);

            var result = new Response();

            VerifyAndParseWebResponse(response, result, false);

            if (!response.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            result.IsSuccess = false;

            try
            {

                var data = response.ResponseXml.Element("CheckinOutResponse")
                                   .Element("CheckedOrders")
                                   .Value;

                // An empty CheckedOrders leaves IsSuccess false, so a reply that confirms nothing
                // becomes NoResults and the order is left untouched.
                if (data!=null && !string.IsNullOrEmpty(data))
                {
                    // Empty entries are dropped, so "12,,14" yields "12" and "14". IDs are
                    // compared as text, so a padded entry such as " 14" would not match detail 14.
                    var split = data.Split(new [] {','},System.StringSplitOptions.RemoveEmptyEntries).ToList();

                    // Only details the server listed are changed; the others keep their status.
                    // For example, with details 12, 13 and 14 and a check-in reply of "12,14",
                    // details 12 and 14 become CheckedIn with the local time as check-in date, and
                    // 13 stays as it was.
                    foreach (var detail in order.Details)
                    {
                        if (split.Contains(detail.OrderDetailID.ToString()))
                        {
                            if (enter)
                            {
                                detail.Status = BarcodeStatus.CheckedIn;
                                detail.CheckInDate = System.DateTime.Now;
                            }
                            else
                            {
                                // Checking out sets the status back to OK; the earlier CheckInDate
                                // is not cleared.
                                detail.Status = BarcodeStatus.OK;
                            }
                        }
                    }
                    result.IsSuccess = true;

                    // Recomputes the order-level status from the updated details. In the example
                    // above it becomes AllCheckedIn only if 13 was already CheckedIn, otherwise
                    // PartialCheckin.
                    SetBarcodeOrderStatus(order);
                }

            }
            catch (System.Exception)
            {
                result.IsSuccess = false;
            }

            if (!result.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.NoResults);
            }

            return result;
        }

        /// <summary>
        /// Checks in by barcode in one call and reports in CheckinCount how many entries the server
        /// confirmed.
        /// </summary>
        public async Task<CheckinResponse> AutoCheckinBarcode(string barcode, string eventIDs)
        {
            var query = PathManager.PrepareQuery(string.Format("barcode_checkin?barcode={0}&eventIds={1}", barcode, eventIDs));
            // The reply root is CheckinOutResponse, the same one the detail-level check-in methods
            // read.
            var connect = new WsConnect("CheckinOutResponse");
            var response = await connect.MakeAsyncRequest(query);

            var result = new CheckinResponse();

            VerifyAndParseWebResponse(response, result, false);

            if (!response.IsSuccess)
            {
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {

                // result.IsSuccess was copied from response just above and is true on this path,
                // so this block runs for every successful request.
                if (result.IsSuccess)
                { 
                    var data = response.ResponseXml.Element("CheckinOutResponse").Element("CheckedOrders").Value;

                    if (data != null && !string.IsNullOrEmpty(data))
                    {
                        var split = data.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();

                        // Counts only non-empty entries: "5,8,9" gives 3 and "5,,8" gives 2. An
                        // empty CheckedOrders skips this assignment.
                        result.CheckinCount = split.Count;

                        result.IsSuccess = true;
                    }
                }


                // A count of 0 overrides the copied success and reports NoResults.
                if (result.CheckinCount == 0)
                {
                    result.IsSuccess = false;
                    result.Error = new Error("", ErrorMode.NoResults);
                }

            }
            catch (System.Exception)
            {
                // Unlike the detail-level check-in methods, a parse exception here is reported as
                // ParserFailure.
                result.IsSuccess = false;
                result.Error = new Error("", ErrorMode.ParserFailure);
            }

            return result;
        }

        /// <summary>
        /// Searches orders with the given mode and an optional event filter, and returns the
        /// matching details together with the price groups in the reply.
        /// </summary>
        public async Task<BarcodeResult> SearchBarcodeOrders(string searchString, SearchMode mode,string eventIDs = "")
        {
            // The search text is URI-escaped and the mode is sent as its integer value. eventIDs
            // defaults to an empty string, which sends an empty eventIDs parameter.
            var query = PathManager.PrepareQuery(string.Format("search_v2?searchString={0}&searchType={1}&eventIDs={2}", System.Uri.EscapeDataString(searchString), (int)mode,eventIDs));
            var connect = new WsConnect("barcoderesults",true);
            var response = await connect.MakeAsyncRequest(query);

            var result = new BarcodeResult();

            VerifyAndParseWebResponse(response, result);

            if (!response.IsSuccess)
            {
                result.IsSuccess = false;
                // The transport error message is kept in the new Error, so the caller can see why
                // the request failed.
                result.Error = new Error(response.Error.ErrorMessage, ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {
                // Details are read from attributes with short names, each through .Value. A detail
                // missing any of them throws, and the whole search becomes ParserFailure carrying
                // the exception message. The status attribute is an integer cast directly to
                // BarcodeStatus. A missing orderdetails element also throws, because Element
                // returns null.
                result.Details = response.ResponseXml.Element("barcoderesults")
                                      .Element("orderdetails")
                                      .Elements("detail").Select(x => new BarCodeDetail
                                      {
                                          ParticipantName=x.Attribute("pname").Value,
                                          OrderDetailID = x.Attribute("odid").Value.ToInt(),
                                          OrderID=x.Attribute("oid").Value.ToInt(),
                                          CheckInDate=x.Attribute("checkdate").Value.ToDateTime(),
                                          OrderDate=x.Attribute("odate").Value.ToDateTime(),
                                          DeletedDate=x.Attribute("deldate").Value.ToDateTime(),
                                          PriceID= x.Attribute("pid").Value.ToInt(),
                                          EventId= x.Attribute("eid").Value.ToInt(),
                                          Email= x.Attribute("mail").Value,
                                          Price= x.Attribute("price").Value.ToDecimal(),
                                          RefundDate= x.Attribute("refdate").Value.ToDateTime(),
                                          Currency= x.Attribute("cur").Value.ToCurrency(),
                                          Status= (BarcodeStatus)x.Attribute("s").Value.ToInt(),
                                          Quantity= x.Attribute("q").Value.ToInt(),
                                          FirstName = x.Attribute("fn").Value,
                                          LastName= x.Attribute("ln").Value,
                                      }).ToList();

                // Prices use Elements on the sequence, so a reply without pricegroups yields an
                // empty list instead of throwing.
                result.Prices = response.ResponseXml.Element("barcoderesults")
                                             .Elements("pricegroups")
                                             .Elements("price")
                                             .Select(x => new PriceGroup
                                             {
                                                 Name= x.Attribute("name").Value,
                                                 Id = x.Attribute("id").Value.ToInt()
                                             }).ToList();
                          

                result.IsSuccess = true;

                // Price groups alone do not count: with no details the search reports NoResults
                // with the message "Count was 0".
                if (result.Details.Count == 0)
                {
                    result.IsSuccess = false;
                    result.Error = new Error("Count was 0", ErrorMode.NoResults);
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
        /// Lists the attendees of one event that match the search text, in the same BarcodeResult
        /// shape as SearchBarcodeOrders but with fewer fields read.
        /// </summary>
        public async Task<BarcodeResult> SearchAttendees(string searchString,int eventID)
        {
            var query = PathManager.PrepareQuery(string.Format("attendees_v2?searchString={0}&eventID={1}", System.Uri.EscapeDataString(searchString), eventID));
            var connect = new WsConnect("barcoderesults", true);
            var response = await connect.MakeAsyncRequest(query);

            var result = new BarcodeResult();

            VerifyAndParseWebResponse(response, result);

            if (!response.IsSuccess)
            {
                result.IsSuccess = false;
                result.Error = new Error( response.Error.ErrorMessage, ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {
                // Unlike SearchBarcodeOrders, orderdetails is reached with Elements, so a missing
                // element gives an empty list and ends as NoResults, not ParserFailure. Check-in,
                // deleted and refund dates, event ID and status are not read and keep their
                // defaults.
                result.Details = response.ResponseXml.Element("barcoderesults")
                                      .Elements("orderdetails")
                                      .Elements("detail").Select(x => new BarCodeDetail
                                      {
                                          ParticipantName = x.Attribute("pname").Value,
                                          OrderDetailID = x.Attribute("odid").Value.ToInt(),
                                          OrderID = x.Attribute("oid").Value.ToInt(),
                                          OrderDate = x.Attribute("odate").Value.ToDateTime(),
                                          PriceID = x.Attribute("pid").Value.ToInt(),
                                          Email = x.Attribute("mail").Value,
                                          Price = x.Attribute("price").Value.ToDecimal(),
                                          Currency = x.Attribute("cur").Value.ToCurrency(),
                                          Quantity = x.Attribute("q").Value.ToInt(),
                                          FirstName = x.Attribute("fn").Value,
                                          LastName = x.Attribute("ln").Value,
                                      }).ToList();

                result.Prices = response.ResponseXml.Element("barcoderesults")
                                             .Elements("pricegroups")
                                             .Elements("price")
                                             .Select(x => new PriceGroup
                                             {
                                                 Name = x.Attribute("name").Value,
                                                 Id = x.Attribute("id").Value.ToInt()
                                             }).ToList();


                result.IsSuccess = true;

                if (result.Details.Count == 0)
                {
                    result.IsSuccess = false;
                    result.Error = new Error("Count was 0", ErrorMode.NoResults);
                }

            }
            catch (System.Exception ex)
            {
                result.IsSuccess = false;
                result.Error = new Error( ex.Message, ErrorMode.ParserFailure);
            }

            return result;
        }


        /// <summary>
        /// Fetches the key/value detail rows of one attendee; yes and no are the display texts used
        /// for rows of type 4.
        /// </summary>
        public async Task<AttendeeDetailList> GetAttendeeDetails(int orderdetailID,string yes,string no)
        {
            // The order detail ID is sent in the parameter named oid.
            var query = PathManager.PrepareQuery(string.Format("attendee?oid={0}", orderdetailID));
            var connect = new WsConnect("attendees", true);
            var response = await connect.MakeAsyncRequest(query);

            var result = new AttendeeDetailList();

            VerifyAndParseWebResponse(response, result);

            if (!response.IsSuccess)
            {
                result.IsSuccess = false;
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {


                result.Details = response.ResponseXml.Element("attendees")
                                         .Element("details")
                                         .Elements("detail").Select(x => new AttendeeDetail
                                         {
                                             Key = x.Attribute("key").Value,
                                             Value = x.Attribute("val").Value,
                                             Type=x.Attribute("type").Value.ToInt()
                                         }).ToList();


                result.IsSuccess = true;

                // Rows of type 4 hold a number that is replaced with a text: a value above 0
                // becomes yes, and 0 or less becomes no. For example, "1" shows as yes and "0" as
                // no. This runs before the empty check and does not change the outcome.
                foreach(var item in result.Details)
                {
                    if (item.Type == 4)
                    {
                        var value = item.Value.ToInt();

                        item.Value = value > 0 ? yes : no;
                    }
                }

                if (result.Details.Count == 0)
                {
                    result.IsSuccess = false;
                    result.Error = new Error("", ErrorMode.NoResults);
                }

            }
            catch (System.Exception )
            {
                result.IsSuccess = false;
                result.Error = new Error("", ErrorMode.ParserFailure);
            }

            return result;
        }


        /// <summary>
        /// Loads the favorite events registered for a device; an empty list is reported as
        /// NoResults.
        /// </summary>
        public async Task<FavoriteEventList> GetFavoriteEvents(string deviceID)
        {
            var query = PathManager.PrepareQuery(string.Format("favoriteevents?deviceID={0}", deviceID));
            var connect = new WsConnect("FavoriteEvents");
            var response = await connect.MakeAsyncRequest(query);

            var result = new FavoriteEventList();

            VerifyAndParseWebResponse(response, result, false);

            if (!response.IsSuccess)
            {
                result.IsSuccess = false;
                result.Error = new Error("", ErrorMode.CouldNotConnect);
                return result;
            }

            try
            {


                // Notifications is read twice: once as a count, and once to set HasNotifications,
                // which is true only for counts above 0. A missing child element throws and gives
                // ParserFailure.
                result.Events = response.ResponseXml.Element("FavoriteEvents")
                                         .Element("EventList")
                                         .Elements("FavoriteEvent").Select(x => new FavoriteEvent
                                         {
                                             FavoriteID = x.Element("FavoriteID").Value.ToInt(),
                                             ClubID = x.Element("ClubID").Value.ToInt(),
                                             ClubName = x.Element("ClubName").Value,
                                             EventName = x.Element("Name").Value,
                                             EventID = x.Element("EventID").Value.ToInt(),
                                             Schedule = x.Element("Schedule").Value.ToDateTime(),
                                             Notifications = x.Element("Notifications").Value.ToInt(),
                                             RegisteredCount = x.Element("Registered").Value.ToInt(),
                                             HasNotifications = x.Element("Notifications").Value.ToInt() > 0
                                         }).ToList();


                result.IsSuccess = true;

                if (result.Events.Count == 0)
                {
                    result.IsSuccess = false;
                    result.Error = new Error("", ErrorMode.NoResults);
                }

            }
            catch (System.Exception)
            {
                result.IsSuccess = false;
                result.Error = new Error("", ErrorMode.ParserFailure);
            }

            return result;
        }



        /// <summary>
        /// Removes one favorite; the result holds only the transport outcome, because the reply
        /// body is not read.
        /// </summary>
        public async Task<Response> RemoveFavoriteEvent(int favoriteID)
        {
            var query = PathManager.PrepareQuery(string.Format("removefavorite?favoriteID={0}", favoriteID));
            var connect = new WsConnect("NotificationResponse");
            var response = await connect.MakeAsyncRequest(query);

            var result = new Response();

            VerifyAndParseWebResponse(response, result, false);
            return result;
        }

        public async Task<Response> RemoveFavoriteEvents(List<int> ids)
        {
            // IDs are sent comma-separated, so [3, 7, 9] becomes "3,7,9"; an empty list sends an
            // empty favoriteIDs parameter.
            var idString = string.Join(",", ids);

            var query = PathManager.PrepareQuery(string.Format("removefavorites?favoriteIDs={0}", idString));
            var connect = new WsConnect("NotificationResponse");
            var response = await connect.MakeAsyncRequest(query);

            var result = new Response();

            VerifyAndParseWebResponse(response, result, false);
            return result;
        }


        /// <summary>
        /// Adds an event to the favorites and returns the new favorite's ID in FavoriteID.
        /// </summary>
        public async Task<AddFavoriteResponse> AddFavoriteEvent(int eventID)
        {
            var query = PathManager.PrepareQuery(string.Format("addfavorite?eventID={0}", eventID));
            var connect = new WsConnect("AddFavoriteResponse");
            var response = await connect.MakeAsyncRequest(query);

            var result = new AddFavoriteResponse();

            // IsSuccess stays as copied, and there is no early return on a failed request, so
            // parsing is attempted either way.
            VerifyAndParseWebResponse(response, result, false);

            try
            {
                // A reply without FavoriteID throws, and the catch then replaces the copied
                // outcome with NoResults.
                result.FavoriteID = response.ResponseXml.Element("AddFavoriteResponse")
                                          .Element("FavoriteID")
                                          .Value.ToInt();
            }
            catch (System.Exception)
            {
                result.IsSuccess = false;
                result.Error = new Error("", ErrorMode.NoResults);
            }

            return result;
        }

        /// <summary>
        /// Registers a push device by sending both the old and the new device ID, and returns the
        /// integer DeviceID from the reply.
        /// </summary>
        public async Task<NotificationResponse> RegisterDeviceID(string oldDeviceID,string newDeviceID, DevicePlatform platform, bool ukVersion, int did = 0)
        {
            var res = new NotificationResponse();
            // The version parameter is inverted: ukVersion true sends 0 and false sends 1. The
            // platform is sent as its integer value, and did defaults to 0.
            var query = PathManager.PrepareQuery(string.Format("registerpushdevice?oldid={0}&newid={1}&platform={2}&version={3}&did={4}", oldDeviceID,newDeviceID, (int)platform, ukVersion ? 0 : 1, did));
            var connect = new WsConnect("NotificationResponse");
            var response = await connect.MakeAsyncRequest(query);
            VerifyAndParseWebResponse(response, res, false);

            try
            {
                // A reply without DeviceID throws, and the catch replaces the copied outcome with
                // NoResults.
                res.DeviceID = response.ResponseXml.Element("NotificationResponse")
                                          .Element("DeviceID")
                                          .Value.ToInt();
            }
            catch (System.Exception)
            {
                res.IsSuccess = false;
                res.Error = new Error("", ErrorMode.NoResults);
            }

            return res;
        }

        /// <summary>
        /// Sends the device language as its integer value. The method returns void, so callers
        /// cannot await it and the outcome in result is not passed back.
        /// </summary>
        public async void SetDeviceLanguage(string deviceID, int did, AppLanguage lang)
        {
            var query = PathManager.PrepareQuery(string.Format("devicelanguage?deviceID={0}&did={1}&language={2}", deviceID, did, (int)lang));
            var connect = new WsConnect("NotificationResponse");
            var response = await connect.MakeAsyncRequest(query);

            var result = new Response();

            VerifyAndParseWebResponse(response, result, false);

        }


        /// <summary>
        /// Removes a push device registration; only the transport outcome is returned.
        /// </summary>
        public async Task<Response> UnRegisterDeviceID(string deviceID, DevicePlatform platform, int did)
        {
            var query = PathManager.PrepareQuery(string.Format("unregisterpushdevice?deviceID={0}&platform={1}&did={2}", deviceID, (int)platform,did));
            var connect = new WsConnect("NotificationResponse");
            var response = await connect.MakeAsyncRequest(query);

            var result = new Response();

            VerifyAndParseWebResponse(response, result, false);
            return result;
        }


        /// <summary>
        /// Updates stored device settings and uses the server's Success flag as the outcome.
        /// </summary>
        public async Task<Response> UpdateDeviceData(string deviceID, int platform, int language, bool enablePush)
        {
            // string.Format writes enablePush as "True" or "False", unlike SetEventPushOptions,
            // which sends 1 or 0.
            var query = PathManager.PrepareQuery(string.Format("devicedata?deviceid={0}&platform={1}&CoreLanguage={2}&enablepush={3}", deviceID, platform, language, enablePush));
            var connect = new WsConnect("NotificationResponse");
            var response = await connect.MakeAsyncRequest(query);

            var result = new Response();

            VerifyAndParseWebResponse(response, result, false);

            // Here the copied status in result is checked, so a failed request returns with its
            // copied error before parsing.
            if (!result.IsSuccess)
            {
                return result;
            }

            try
            {
                // The comparison with "true" is exact and case-sensitive, so a value such as
                // "True" or "1" gives false, and that case sets no Error.
                result.IsSuccess = response.ResponseXml.Element("NotificationResponse")
                                                       .Element("Success")
                                                       .Value == "true";
            }
            catch (System.Exception )
            {
                result.IsSuccess = false;
                result.Error = new Error("", ErrorMode.NoResults);
            }


            return result;
        }


        /// <summary>
        /// Sets the daily and realtime push options for one event of a favorite; both flags are
        /// sent as 1 or 0.
        /// </summary>
        public async Task<Response> SetEventPushOptions(string deviceID, int eventID, bool pushDaily, bool pushRealtime, int favoriteID)
        {
            var query = PathManager.PrepareQuery(string.Format("eventpush?deviceid={0}&eventID={1}&pushdaily={2}&pushRealtime={3}&favoriteID={4}", deviceID, eventID, pushDaily?1:0, pushRealtime?1:0,favoriteID));
            var connect = new WsConnect("NotificationResponse");
            var response = await connect.MakeAsyncRequest(query);

            var result = new Response();

            VerifyAndParseWebResponse(response, result, false);

            if (!result.IsSuccess)
            {
                return result;
            }

            try
            {
                // Uses the same exact Success check as UpdateDeviceData.
                result.IsSuccess = response.ResponseXml.Element("NotificationResponse")
                                                       .Element("Success")
                                                       .Value == "true";
            }
            catch (System.Exception)
            {
                result.IsSuccess = false;
                result.Error = new Error("", ErrorMode.NoResults);
            }


            return result;
        }


        /// <summary>
        /// Looks up an order by barcode for the given events and returns its details, its price
        /// groups and the computed order status.
        /// </summary>
        public async Task<BarcodeResult> VerifyBarcode(string barcode,string eventIDs)
        {
            var query = PathManager.PrepareQuery(string.Format("barcode?barcode={0}&eventIDs={1}", barcode, eventIDs));
            var connect = new WsConnect("BarcodeResult");
            var response = await connect.MakeAsyncRequest(query);

            var result = new BarcodeResult();

            VerifyAndParseWebResponse(response, result, false);

            // On a failed request the copied status and error are returned unchanged.
            if (!response.IsSuccess)
            {
                return result;
            }

            try
            {
                // The parsed object replaces the instance that received the copied status, so on
                // this path IsSuccess and Error start from a fresh BarcodeResult (an empty one when
                // the reply holds no order), and only a found order sets IsSuccess.
                result = (from c in response.ResponseXml.Elements("BarcodeResult")
                          select new BarcodeResult
                          {
                              OrderID = c.Element("OrderID").Value.ToInt(),
                              OrderDate = c.Element("OrderDate").Value.ToDateTime(),
                              ArrangementName = c.Element("ArrangementName").Value,
                              ArrangementID = c.Element("ArrangementID").Value.ToInt(),
                              Currency=c.Element("Currency").NodeValueOrDefault().ToCurrency()
                          }).FirstOrDefault() ?? new BarcodeResult();

                // Details and prices are read only when an order with a positive ID was found; a
                // missing child element in them throws and marks the result failed.
                if (result.OrderID > 0)
                {
                    result.Details = (from x in response.ResponseXml.Element("BarcodeResult").Element("BarcodeDetails").Elements("BarcodeDetail")
                                      select new BarCodeDetail
                                      {
                                          // Details here are named child elements rather than the
                                          // short attributes the search methods read, and Currency
                                          // is read through NodeValueOrDefault instead of .Value,
                                          // unlike the other fields.
                                          ParticipantName = x.Element("ParticipantName").Value,
                                          OrderDetailID = x.Element("OrderdetailID").Value.ToInt(),
                                          CheckInDate = x.Element("CheckInDate").Value.ToDateTime(),
                                          DeletedDate = x.Element("DeletedDate").Value.ToDateTime(),
                                          OrderDate = x.Element("OrderDate").Value.ToDateTime(),
                                          Email = x.Element("Email").Value,
                                          Price = x.Element("Price").Value.ToDecimal(),
                                          Quantity = x.Element("Quantity").Value.ToInt(),
                                          PriceID = x.Element("PriceID").Value.ToInt(),
                                          Currency = x.Element("Currency").NodeValueOrDefault().ToCurrency(),
                                          RefundDate = x.Element("RefundDate").Value.ToDateTime(),
                                          Status = (BarcodeStatus)x.Element("Status").Value.ToInt()
                                      }).ToList();

                    result.Prices = response.ResponseXml.Element("BarcodeResult")
                                                        .Element("Prices")
                                                        .Elements("PriceGroup")
                                                        .Select(x => new PriceGroup
                                                        {
                                                            Name = x.Element("Name").Value,
                                                            Id = x.Element("Id").Value.ToInt()
                                                        }).ToList();
                    result.IsSuccess = true;
                }

                // The order status is computed on every parse that gets this far, also when no
                // order was found.
                SetBarcodeOrderStatus(result);
            }
            catch (System.Exception)
            {
                // The catch sets IsSuccess to false but assigns no Error.
                result.IsSuccess = false;
            }

            return result;
        }

        /// <summary>
        /// Derives the order-level status from the details' statuses: all CheckedIn, some, or none.
        /// For example, three details with one CheckedIn give PartialCheckin. An empty Details list
        /// gives AllCheckedIn, because 0 checked equals a count of 0.
        /// </summary>
        public void SetBarcodeOrderStatus(BarcodeResult data)
        {
            var checkedCount = 0;
            foreach (var item in data.Details)
            {
                if (item.Status == BarcodeStatus.CheckedIn)
                {
                    checkedCount++;
                }
            }

            if (checkedCount == data.Details.Count)
            {
                data.Status = BarcodeOrderStatus.AllCheckedIn;
            }
            else
            {
                if (checkedCount > 0)
                {
                    data.Status = BarcodeOrderStatus.PartialCheckin;
                }
                else
                {
                    data.Status = BarcodeOrderStatus.NotCheckedIn;
                }
            }
        }

        /// <summary>
        /// Builds the check-in query shared by the single and multi methods. action is 0 for
        /// entering and 1 for leaving, and each caller passes 0 for whichever of order or detail it
        /// is not targeting.
        /// </summary>
        private string CreateEnterRequest(int orderID,int orderDetailID, bool entered,string eventIDs)
        {
            return PathManager.PrepareQuery(string.Format("checkin?action={0}&order={1}&detail={2}&eventIDs={3}", entered ? 0 : 1, orderID, orderDetailID, eventIDs));
        }



        /// <summary>
        /// Copies input's transport outcome into output; every request method calls it before
        /// parsing. When input failed without an Error, output gets a NotSpecified error with the
        /// message "Received null error", so a failed output always carries an Error. Otherwise
        /// IsSuccess and Error are assigned from input as they are.
        /// </summary>
        public static void VerifyAndParseWebResponse(IResponse input, IResponse output, bool triggerError = true)
        {
            if (!input.IsSuccess&&input.Error==null)
            {
                output.IsSuccess = false;
                output.Error = new Error("Received null error", ErrorMode.NotSpecified);
                return;
            }

            output.IsSuccess = input.IsSuccess;
            output.Error = input.Error;
        }
    }
}
