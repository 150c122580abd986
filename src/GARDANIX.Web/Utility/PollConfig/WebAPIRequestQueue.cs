using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Http;
using GARDANIXFileIO.Log;

namespace GARDANIX.Web.Utility.PollConfig
{
    /// <summary>
    /// Requests handled one at a time, in their order, by a worker thread that raises MyProcessWebAPIRequest for each;
    /// the result of the last request of each computer is kept for it to poll.
    /// </summary>
    public class WebAPIRequestQueue
    {
        public enum RequestStatus
        {
            InProgress,
            Success,
            Fail
        }

        /// <summary>What a request came to (InProgress while it waits or runs).</summary>
        public class WebAPIRequestResult
        {
            public RequestStatus MyRequestStatus { get; set; }
            public string ReturnMessage { get; set; }
            public object ReturnObject { get; set; }
            public IHttpActionResult ResponseObject { get; set; }
        }

        private class RequestData
        {
            public string ComputerId;
            public object Data;
        }

        private static readonly string logFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log/WebAPIRequestQueue.log");
        private readonly object _lock = new object();
        private readonly Queue<RequestData> requests = new Queue<RequestData>();
        private readonly Dictionary<string, object> results = new Dictionary<string, object>();
        private Thread worker;

        /// <summary>Milliseconds the worker waits when it has nothing to do.</summary>
        public int SleepTime { get; set; }

        public event ProcessWebAPIRequest MyProcessWebAPIRequest;

        public void StartQueue()
        {
            lock (_lock)
            {
                if (worker == null)
                {
                    worker = new Thread(Run) { IsBackground = true, Name = "WebAPIRequestQueue" };
                    worker.Start();
                }
            }
        }

        /// <summary>Queues the request of this computer; returns how many requests wait before it.</summary>
        public int AddRequestData(string computerId, object data)
        {
            lock (_lock)
            {
                int queueNum = requests.Count;
                requests.Enqueue(new RequestData { ComputerId = computerId, Data = data });
                results[computerId] = new WebAPIRequestResult { MyRequestStatus = RequestStatus.InProgress };
                return queueNum;
            }
        }

        /// <summary>The result of the last request of this computer, or null when it sent none.</summary>
        public object GetRequestResult(string computerId)
        {
            lock (_lock)
            {
                object result;
                results.TryGetValue(computerId, out result);
                return result;
            }
        }

        private void Run()
        {
            while (true)
            {
                RequestData request = null;
                var handler = MyProcessWebAPIRequest;
                lock (_lock)
                {
                    if (handler != null && requests.Count > 0)
                    {
                        request = requests.Dequeue();
                    }
                }
                if (request == null)
                {
                    Thread.Sleep(SleepTime);
                    continue;
                }

                object responseData = null;
                try
                {
                    handler(this, request.Data, ref responseData);
                }
                catch (Exception ex)
                {
                    LogFile.WriteLog("WebAPIRequestQueue - " + request.ComputerId + ": " + ex.Message, logFile);
                    responseData = new WebAPIRequestResult { MyRequestStatus = RequestStatus.Fail, ReturnMessage = ex.Message };
                }
                lock (_lock)
                {
                    // a later request of the same computer still waits: its poll goes on seeing InProgress
                    if (!requests.Any(r => r.ComputerId == request.ComputerId))
                    {
                        results[request.ComputerId] = responseData;
                    }
                }
            }
        }
    }
}
