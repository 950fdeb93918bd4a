/*
 * Holds an optional base URL plus two flags, one for Stripe being enabled and one for deletion.
 */
namespace GallaVio.DataTransferObjects
{
    public class PaymentInformationsDTO
    {
        public string? BaseUrl { get; set; }

        public bool IsStripeEnabled { get; set; }

        public bool IsDeleted { get; set; }
    }
}
