/*
 * Defines the shared contracts: a service that encrypts and decrypts strings, the success flag and
 * error carried by service responses, and the fields of an order detail, including its barcode
 * status, optional dates, currency and ids.
 */
using System;

namespace VelviRio.Shared
{
    public interface ICryptoService
    {
        string EncryptString(string str);
        string DecryptString(string str);
    }

    public interface IResponse
    {
        /// <summary>
        /// Callers check IsSuccess before using the rest of a response, and read Error.ErrorMode
        /// only when it is false.
        /// </summary>
        Boolean IsSuccess { get; set; }
        Error Error { get; set; }

    }

    public interface IOrderDetail
    {
        BarcodeStatus Status { get; set; }
        DateTime? CheckInDate { get; set; }
        DateTime? DeletedDate { get; set; }
        DateTime? RefundDate { get; set; }
        DateTime? OrderDate { get; set; }
        Currency Currency { get; set; }
        String ParticipantName { get; set; }
        String Email { get; set; }
        decimal Price { get; set; }
        String StatusText { get; set; }
        int OrderDetailID { get; set; }
        int OrderID { get; set; }
        int PriceID { get; set; }
    }
}
