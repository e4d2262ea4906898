/*
 * Shared enumerations with fixed numeric values: currencies, device platforms, error modes, app
 * languages, barcode and order check-in states, and barcode search modes. Screens branch on these
 * values, such as ErrorMode deciding which alert to show.
 */
namespace VelviRio.Shared
{
    public enum Currency
    {
        NOK = 0,
        GBP = 1,
        USD = 2,
        DKK = 3,
        SEK = 4,
        EUR = 5,
        /// <summary>
        /// Date formatting is given NONE where no currency applies.
        /// </summary>
        NONE = 6
    }
    
    public enum DevicePlatform
    {
        Android = 0,
        IOS = 1,
        WinPhone = 2,
        Metro = 3
    }

	public enum ErrorMode
	{
		NotSpecified = 0,
		CouldNotConnect = 1,
		InvalidCredentials = 2,
		Timeout = 3,
		ParserFailure = 4,
		ReceiveFailure = 5,
        /// <summary>
        /// EventDetailActivity shows a save-error alert for NoResults and a connection alert for
        /// any other mode.
        /// </summary>
        NoResults = 6
    }

    public enum AppLanguage
    {
        English = 0,
        Norwegian = 1
    }

    public enum BarcodeStatus
    {
        /// <summary>
        /// The only negative value, marking no status.
        /// </summary>
        None = -1,
        OK = 0,
        Refunding = 1,
        Refunded = 2,
        Deleted = 3,
        NotPayed = 4,
        CheckedIn = 5
    }

    public enum BarcodeOrderStatus
    {
        NotCheckedIn = 0,
        PartialCheckin = 1,
        AllCheckedIn = 2
    }

    /// <summary>
    /// What the search text of a barcode search is matched against; the value is sent.
    /// </summary>
    public enum SearchMode
    {
        ParticipantName = 0,
        OrderDetailID = 1
    }
}
