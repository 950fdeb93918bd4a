namespace GallaVio.DataTransferObjects
{
    /// <summary>
    /// Request for the payment information belonging to one licence.
    /// </summary>
    public class GetPaymentInformationsDTO
    {
        /// <summary>
        /// License Id
        /// </summary>
        public string LicenseId { get; set; } = null!;
    }
}
