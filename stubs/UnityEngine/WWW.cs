// Stand-in for Unity's WWW and WWWForm, written for this project: the request is a real HTTP request made with .NET's HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// An HTTP request started when the object is made: POST with the given body (GET when there is
    /// none). isDone turns true when the reply or the failure is in. error is null for a 2xx reply,
    /// "&lt;code&gt; &lt;reason&gt;" for another reply, "couldn't connect to host" when no connection
    /// can be made, else the failure's message; text is the reply body (UTF-8).
    /// </summary>
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly Task<Reply> request;

        private class Reply
        {
            public string Error;
            public byte[] Body = new byte[0];
        }

        public WWW(string url, WWWForm form)
            : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            request = Send(url, postData, headers);
        }

        public bool isDone
        {
            get { return request.IsCompleted; }
        }

        public string error
        {
            get { return isDone ? request.Result.Error : null; }
        }

        /// <summary>The reply body; empty until done.</summary>
        public string text
        {
            get { return isDone ? Encoding.UTF8.GetString(request.Result.Body) : ""; }
        }

        private static async Task<Reply> Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Reply reply = new Reply();
            try
            {
                using (HttpRequestMessage message = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url))
                {
                    if (postData != null)
                        message.Content = new ByteArrayContent(postData);
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> header in headers)
                        {
                            if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                                message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            else
                                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
                    {
                        reply.Body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode)
                            reply.Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.ConnectionError)
            {
                reply.Error = "couldn't connect to host";
            }
            catch (Exception e)
            {
                reply.Error = e.Message;
            }
            return reply;
        }
    }

    /// <summary>Form fields sent url-encoded in the body of a POST.</summary>
    public class WWWForm
    {
        private readonly StringBuilder fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (fields.Length > 0)
                fields.Append('&');
            fields.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(fields.ToString()); }
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                result.Add("Content-Type", "application/x-www-form-urlencoded");
                return result;
            }
        }
    }
}
