/*
 * One vignette record: id and numeric type, an image as Base64 text, license plate, country and
 * name strings, validity, price, expiry flag, country code and a link to its invoice document.
 */
namespace brabeRex.Core.Models
{
    public class VignetteItem
    {
        public int VignetteId { get; set; }

        public int VignetteType { get; set; }

        public string ImageBase64 { get; set; }

        public string LicensePlate { get; set; }

        public string CountryNames { get; set; }

        public string VignetteNames { get; set; }

        public string VignetteShortNames { get; set; }

        /// <summary>
        /// Kept as text, so any date parsing, such as with DateTimeHelper, is left to the caller.
        /// </summary>
        public string ValidFrom { get; set; }

        public string ValidTo { get; set; }

        public int InvoiceDocumentId { get; set; }

        public string InvoiceDocumentGuid { get; set; }

        public string Price { get; set; }

        public bool VignetteExpired { get; set; }

        public string CountryCode { get; set; }
    }
}
