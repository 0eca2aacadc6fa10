namespace Elvavex.Payments
{
    /// <summary>
    /// An order that can be paid through an IPaymentService.
    /// </summary>
    public interface IPayOrder
    {
    }
}
