// Stand-in for Unity's WWW: reads file: and http: addresses; done within the frame it is created in.
using System;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		public string url { get; private set; }
		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }
		public byte[] bytes { get; private set; }

		public override bool keepWaiting { get { return !isDone; } }

		public WWW(string url)
		{
			this.url = url;
			try {
				if (url.StartsWith("file:")) {
					bytes = File.ReadAllBytes(new Uri(url).LocalPath);
				} else {
					// The 10-second limit belongs to this stub only; Unity's WWW has no timeout.
					using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
						bytes = client.GetByteArrayAsync(url).GetAwaiter().GetResult();
				}
				text = System.Text.Encoding.UTF8.GetString(bytes);
			} catch (Exception e) {
				error = e.Message;
				text = "";
			}
			isDone = true;
		}
	}
}
