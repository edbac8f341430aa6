// Stand-in for UniTask's awaiter of a UnityWebRequest: awaiting SendWebRequest gives the request
// once it is done, on the frame loop.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace UniRx.Async
{
    public static class UnityWebRequestAsyncExtensions
    {
        public static TaskAwaiter<UnityWebRequest> GetAwaiter(this UnityWebRequestAsyncOperation operation)
        {
            var source = new TaskCompletionSource<UnityWebRequest>();
            Engine.WaitFor(() => operation.isDone, () => source.TrySetResult(operation.webRequest));
            return source.Task.GetAwaiter();
        }
    }
}
