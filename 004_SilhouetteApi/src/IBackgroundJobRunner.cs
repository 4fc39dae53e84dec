/*
 * Enqueues sync or async method calls as background jobs with string ids, and deletes jobs by id.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Silhouette.Api;

public interface IBackgroundJobRunner
{
    string Enqueue<T>(Expression<Func<T, Task>> methodCall);

    string Enqueue<T>(Expression<Action<T>> methodCall);

    bool Delete(string jobId);
}
