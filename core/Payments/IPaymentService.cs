namespace Elvavex.Payments
{
    /// <summary>
    /// A payment gateway; the web layer's IWebPaymentService builds on it.
    /// </summary>
    public interface IPaymentService
    {
    }
}
