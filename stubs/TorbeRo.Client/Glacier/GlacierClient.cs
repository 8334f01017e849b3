// Stand-in for the maker's Glacier client library (see README.md): Glacier's REST API over HttpClient, each request
// signed with AWS Signature Version 4 for the service "glacier".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TorbeRo.Client;
using TorbeRo.Client.Options;
using TorbeRo.Core.TransferManagement;

namespace TorbeRo.S3Client.Glacier
{
	internal class GlacierClient
	{
		private const int TreeHashChunk = 1024 * 1024;

		private readonly GlacierSettings m_settings;
		private readonly HttpClient m_http;

		public GlacierClient(GlacierSettings settings)
		{
			m_settings = settings;
			m_http = new HttpClient(ConfigHelper.CreateHandler()) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
		}

		public GlacierSettings Settings
		{
			get { return m_settings; }
		}

		// AWS_ENDPOINT_URL when set, else Amazon's endpoint of the region.
		private Uri Endpoint(string region)
		{
			string endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
			if (string.IsNullOrEmpty(endpoint))
				endpoint = (m_settings.UseSSL ? "https" : "http") + "://glacier." + region + ".amazonaws.com";
			return new Uri(endpoint);
		}

		// Sends a signed request to /-/path of the region's endpoint; a failure status throws with the server's answer.
		public HttpResponseMessage Send(HttpMethod method, string region, string path, byte[] body, IDictionary<string, string> headers, bool check = true)
		{
			Uri uri = new Uri(Endpoint(region), "/-/" + path);
			string payloadHash = Hex(SHA256.HashData(body ?? Array.Empty<byte>()));
			string date = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
			string scope = date.Substring(0, 8) + "/" + region + "/glacier/aws4_request";
			SortedDictionary<string, string> signed = new SortedDictionary<string, string>(StringComparer.Ordinal)
			{
				{ "host", uri.Authority },
				{ "x-amz-content-sha256", payloadHash },
				{ "x-amz-date", date },
				{ "x-amz-glacier-version", "2012-06-01" }
			};
			string signedNames = string.Join(";", signed.Keys);
			string canonical = method.Method + "\n" + uri.AbsolutePath + "\n" + uri.Query.TrimStart('?') + "\n"
				+ string.Concat(signed.Select(h => h.Key + ":" + h.Value + "\n")) + "\n" + signedNames + "\n" + payloadHash;
			string toSign = "AWS4-HMAC-SHA256\n" + date + "\n" + scope + "\n" + Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)));

			// The signing key is derived through the scope's parts; the last step signs the string itself.
			byte[] signature = Encoding.UTF8.GetBytes("AWS4" + m_settings.AWSSecret);
			foreach (string part in new[] { date.Substring(0, 8), region, "glacier", "aws4_request", toSign })
				signature = HMACSHA256.HashData(signature, Encoding.UTF8.GetBytes(part));

			HttpRequestMessage request = new HttpRequestMessage(method, uri);
			if (body != null)
				request.Content = new ByteArrayContent(body);
			foreach (KeyValuePair<string, string> header in signed.Where(h => h.Key != "host").Concat(headers ?? new Dictionary<string, string>()))
				request.Headers.TryAddWithoutValidation(header.Key, header.Value);
			request.Headers.TryAddWithoutValidation("Authorization", "AWS4-HMAC-SHA256 Credential=" + m_settings.AWSKey + "/" + scope
				+ ", SignedHeaders=" + signedNames + ", Signature=" + Hex(signature));

			HttpResponseMessage response = m_http.Send(request);
			if (check && !response.IsSuccessStatusCode)
			{
				string answer = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
				string message = string.Format("Glacier {0} /-/{1}: {2} {3}", method, path, (int)response.StatusCode, answer);
				response.Dispose();
				throw new InvalidOperationException(message);
			}
			return response;
		}

		public JsonElement Json(HttpMethod method, string region, string path)
		{
			using (HttpResponseMessage response = Send(method, region, path, null, null))
				return JsonSerializer.Deserialize<JsonElement>(response.Content.ReadAsStream());
		}

		public byte[] Bytes(string region, string path)
		{
			using (HttpResponseMessage response = Send(HttpMethod.Get, region, path, null, null))
			using (MemoryStream buffer = new MemoryStream())
			{
				response.Content.ReadAsStream().CopyTo(buffer);
				return buffer.ToArray();
			}
		}

		// Glacier's SHA-256 tree hash: the hashes of 1 MB chunks, combined pairwise up to one.
		public static string TreeHash(byte[] body)
		{
			List<byte[]> hashes = new List<byte[]>();
			for (int offset = 0; offset < body.Length || hashes.Count == 0; offset += TreeHashChunk)
				hashes.Add(SHA256.HashData(body.AsSpan(offset, Math.Min(TreeHashChunk, body.Length - offset))));
			while (hashes.Count > 1)
			{
				hashes = Enumerable.Range(0, (hashes.Count + 1) / 2).Select(i => 2 * i + 1 < hashes.Count
					? SHA256.HashData(hashes[2 * i].Concat(hashes[2 * i + 1]).ToArray()) : hashes[2 * i]).ToList();
			}
			return Hex(hashes[0]);
		}

		private static string Hex(byte[] bytes)
		{
			return Convert.ToHexStringLower(bytes);
		}
	}
}
