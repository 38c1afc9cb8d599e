using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace WhatNote.Tests
{
	/// <summary>
	/// A small HTTP server on 127.0.0.1 that serves the pages a test puts into it (a watch page, a
	/// thumbnail, a playlist); any other path answers 404.
	/// </summary>
	public sealed class LocalServer : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly ConcurrentDictionary<string, Tuple<string, byte[]>> _pages = new ConcurrentDictionary<string, Tuple<string, byte[]>>();

		public LocalServer()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			_listener.Start();
			Task.Run(Serve);
		}

		public int Port { get; }

		/// <summary>The address of a path on this server, e.g. Url("youtube.com/watch?v=KEY").</summary>
		public string Url(string path) => "http://127.0.0.1:" + Port + "/" + path;

		public void Add(string path, string contentType, byte[] body) => _pages[path] = Tuple.Create(contentType, body);

		public void Add(string path, string contentType, string body) => Add(path, contentType, Encoding.UTF8.GetBytes(body));

		async Task Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				var path = context.Request.Url.PathAndQuery.TrimStart('/');
				if (_pages.TryGetValue(path, out var page))
				{
					context.Response.ContentType = page.Item1;
					context.Response.ContentLength64 = page.Item2.Length;
					await context.Response.OutputStream.WriteAsync(page.Item2, 0, page.Item2.Length);
				}
				else
				{
					context.Response.StatusCode = 404;
				}
				context.Response.Close();
			}
		}

		public void Dispose() => _listener.Close();
	}
}
