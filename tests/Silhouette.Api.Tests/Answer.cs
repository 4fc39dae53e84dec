using System;
using Castle.DynamicProxy;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// Answers every call on a proxy of a fake with what the given function returns for it.
    /// </summary>
    internal sealed class Answer : IInterceptor
    {
        private readonly Func<IInvocation, object> answer;

        public Answer(Func<IInvocation, object> answer) => this.answer = answer;

        public void Intercept(IInvocation invocation) => invocation.ReturnValue = answer(invocation);
    }
}
