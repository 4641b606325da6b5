// Stand-in for the UnityHTTP client (namespace HTTP): Send really sends the request with HttpClient on a
// task; the callback gets the finished request (isDone, response.status or exception) on the main thread,
// in a later frame, through the hidden PluginRunner.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using PluginStandIns;

namespace HTTP
{
	public class Response
	{
		public int status;
	}

	public class Request
	{
		static readonly HttpClient Client = new HttpClient();

		public string method;
		public string uri;
		public byte[] bytes;
		public bool isDone;
		public Response response;
		public Exception exception;

		public Request(string method, string uri, byte[] bytes)
		{
			this.method = method;
			this.uri = uri;
			this.bytes = bytes;
		}

		public void Send(Action<Request> callback)
		{
			PluginRunner runner = PluginRunner.Current;
			PluginRunner.TrackIO(Task.Run(async () =>
			{
				try
				{
					using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), uri))
					{
						if (bytes != null) message.Content = new ByteArrayContent(bytes);
						using (HttpResponseMessage answer = await Client.SendAsync(message))
							response = new Response { status = (int)answer.StatusCode };
					}
				}
				catch (Exception e) { exception = e; }
				isDone = true;
				if (callback != null) runner.Post(() => callback(this));
			}));
		}
	}
}
