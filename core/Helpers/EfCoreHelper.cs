using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Helpers
{
    public static class EfCoreHelper
    {
        /// <summary>
        /// The row count of the query, or null when the COUNT query fails (the caller then pages
        /// without a total).
        /// </summary>
        public static int? CountWithTry<T>(IQueryable<T> query, DbContext ctx)
        {
            try
            {
                return query.Count();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
