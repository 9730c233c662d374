using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public class OverlapRightPanelViewModel : PropertyChangedBase
    {
        
        /// <summary>
        /// Completes once; awaiting Result yields true for Ok or false for Cancel, and whichever is
        /// called first decides it.
        /// </summary>
        private readonly TaskCompletionSource<bool> _taskSource = new TaskCompletionSource<bool>();

        public Task<bool> Result => _taskSource.Task;

        public virtual void Ok()
        {
            // TrySetResult ignores every call after the first, so pressing both buttons never
            // throws.
            _taskSource.TrySetResult(true);
        }

        public virtual void Cancel()
        {
            _taskSource.TrySetResult(false);
        }

        private bool _canOk = true;
        
        /// <summary>
        /// Describes whether user can press OK button to confirm his choice.
        /// </summary>
        public virtual bool CanOk
        {
            get => _canOk;
            set
            {
                // Skipping equal values avoids raising a change notification that nothing needs.
                if (_canOk == value)
                    return;
                _canOk = value;
                NotifyOfPropertyChange(() => CanOk);
            }
        }
        
        /// <summary>
        /// Get property (or field) information. For example,
        /// MemberInfo fi = ((MemberExpression) stateExpr.Body).Member;
        /// </summary>
        /// <param name="expression">Expression pointing to desired property</param>
        /// <returns>MemberInfo structure</returns>
        public static MemberInfo GetMemberInfo(Expression expression)
        {
            var lambda = (LambdaExpression)expression;
            // A value-type member converted to object arrives wrapped in a Convert node.
            return lambda.Body is UnaryExpression unaryExpression 
                ? ((MemberExpression) unaryExpression.Operand).Member 
                : ((MemberExpression) lambda.Body).Member;
        }
    }
}
