/*
 * Exercises the module end to end inside a real ASP.NET application domain. Each test copies the
 * site's web.config into a fresh temporary folder, optionally with one attribute's text swapped,
 * and copies the module and test assemblies next to it. It then boots an application there and
 * sends requests through SiteHost. SiteHost builds a ResponseRecordingRequest for each page and
 * lets HttpRuntime process it. It returns the status or Location header captured while the
 * response was sent, so the tests can assert on redirect targets and 302 statuses.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace Valvidor.WebSiteWatcher.Tests
{
	/// <summary>
	/// Runs inside the ASP.NET application domain that ApplicationHost creates over a copy of the site.
	/// </summary>
	public class SiteHost : MarshalByRefObject
	{
		public string GetLocation(string page)
		{
			// Every call processes a new request, so GetLocation and GetStatus on the same page
			// run the pipeline twice.
			return Process(page).Location;
		}

		public int GetStatus(string page)
		{
			return Process(page).Status;
		}

		private static ResponseRecordingRequest Process(string page)
		{
			ResponseRecordingRequest request = new ResponseRecordingRequest(page);
			// The request runs through the hosted application's pipeline, including the module,
			// and the overridden Send methods record values as the response goes out.
			HttpRuntime.ProcessRequest(request);
			return request;
		}
	}

	public class ResponseRecordingRequest : SimpleWorkerRequest
	{
		/// <summary>
		/// Location stays null when no Location header is sent, which the tests read as "not
		/// redirected".
		/// </summary>
		public string Location;
		public int Status;

		/// <summary>
		/// The query string is null and the body goes to TextWriter.Null, because only the status
		/// and headers are inspected.
		/// </summary>
		public ResponseRecordingRequest(string page) : base(page, null, TextWriter.Null)
		{
		}

		public override void SendStatus(int statusCode, string statusDescription)
		{
			Status = statusCode;
			base.SendStatus(statusCode, statusDescription);
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			// Only the Location header is captured; every header is still passed on to the base
			// implementation.
			if (index == HeaderLocation)
				Location = value;
			base.SendKnownResponseHeader(index, value);
		}
	}

	public class WebSiteWatcherModuleTests
	{
		// A fresh copy of the site's web.config, with the original text replaced by the variant, hosted by ASP.NET.
		private static SiteHost StartSite(string original = null, string variant = null)
		{
			string binFolder = AppDomain.CurrentDomain.BaseDirectory;
			// A GUID-named folder gives each test its own site, so one test's web.config edit
			// cannot affect another.
			string folder = Path.Combine(Path.GetTempPath(), "webSiteWatcher-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "bin"));
			string config = File.ReadAllText(Path.Combine(binFolder, "site", "web.config"));
			// Replace changes every occurrence of original and leaves the text unchanged if it is
			// not found.
			File.WriteAllText(Path.Combine(folder, "web.config"), original == null ? config : config.Replace(original, variant));
			// The hosted domain loads assemblies from its own bin folder, so the module assemblies
			// and the assembly defining SiteHost are copied there.
			foreach (string dll in new[] { "Valvidor.WebSiteWatcher.Config.dll", "Valvidor.WebSiteWatcher.Business.dll", Path.GetFileName(typeof(SiteHost).Assembly.Location) })
				File.Copy(Path.Combine(binFolder, dll), Path.Combine(folder, "bin", dll));
			// SiteHost is created inside the new application domain and reached through a proxy,
			// which is why it derives from MarshalByRefObject.
			return (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", folder);
		}

		[Fact]
		public void WholeSiteBlockedSendsPagesToTheDownPage()
		{
			SiteHost site = StartSite("isBlocked=\"false\"", "isBlocked=\"true\"");
			Assert.Equal("/down.html", site.GetLocation("index.html"));
			// The request ends at the redirect: the missing page's handler would answer 404.
			Assert.Equal(302, site.GetStatus("index.html"));
			// The down page itself is not redirected.
			Assert.Null(site.GetLocation("down.html"));
		}

		[Fact]
		public void BlockedFoldersAndPagesAreRedirected()
		{
			SiteHost site = StartSite();
			Assert.Equal("/folderdown.html", site.GetLocation("reports/index.html"));
			Assert.Equal("/pagedown.html", site.GetLocation("closed.html"));
			// A blocked page inside a blocked folder goes to the page-down URL, so the page rule
			// wins over the folder rule.
			Assert.Equal("/pagedown.html", site.GetLocation("reports/closed.html"));
			Assert.Equal(302, site.GetStatus("reports/index.html"));
			Assert.Equal(302, site.GetStatus("closed.html"));
			Assert.Null(site.GetLocation("index.html"));
		}

		[Fact]
		public void UnusedWatcherRedirectsNothing()
		{
			SiteHost site = StartSite("isUsed=\"true\"", "isUsed=\"false\"");
			// With isUsed set to false, even a configured blocked page is not redirected.
			Assert.Null(site.GetLocation("closed.html"));
		}
	}
}
