using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace FiberizerWeb.Infrastructure
{
    // The errors a form property can have, each with its condition and message.
    public class ValidationRule
    {
        public Expression<Func<string>> Expression { get; set; }

        public List<ErrorDescription> ErrorDescriptions { get; } = new List<ErrorDescription>();

        public ValidationRule Error(ErrorDescription errorDescription)
        {
            ErrorDescriptions.Add(errorDescription);
            return this;
        }
    }
}
