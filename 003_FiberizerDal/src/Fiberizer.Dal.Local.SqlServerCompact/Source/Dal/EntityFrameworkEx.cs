/*
 * Adds a set extension that removes all entities matching a predicate.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace Fiberizer.Dal
{
    public static class EntityFrameworkEx
    {
        public static void BatchDelete<TEntity>(this IDbSet<TEntity> dbset, Expression<Func<TEntity, bool>> match) where TEntity : class
        {
            // ToList runs the query first, so Remove never alters the sequence being enumerated.
            foreach (var item in dbset.Where(match).ToList())
            {
                dbset.Remove(item);
            }
        }
    }
}
