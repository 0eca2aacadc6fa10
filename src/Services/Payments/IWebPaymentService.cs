using Elvavex.Payments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Elvavex.Web.Services.Payments
{
    /// <summary>
    /// Payment model.
    /// </summary>
    public interface IWebPaymentService : IPaymentService, Common.IKeyService<string>
    {
        /// <summary>
        /// The reposiotry name that provides order data.
        /// </summary>
        string RepositoryName { get; set; }

        /// <summary>
        /// Render payment.
        /// </summary>
        Task<RenderFragment> RenderPayment(IPayOrder order);

        /// <summary>
        /// The order is looked up by passing a predicate to the supplied delegate, so the caller
        /// decides how orders of type T are queried and fetched.
        /// </summary>
        Task<IActionResult> CallAction<T>(ControllerContext context, string actionName, Func<Expression<Func<T, bool>>, Task<T>> getOrderFromUUID) where T : class, IPayOrder;
    }
}
