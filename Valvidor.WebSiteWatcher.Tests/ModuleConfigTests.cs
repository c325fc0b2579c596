/*
 * Checks how ModuleConfig turns a configuration section's XML into ModuleSettings. Each test
 * builds a literal section, reads it through Read, and asserts on the resulting properties or on
 * the exception that is raised. Together the tests fix three behaviours: folder and page entries
 * are lower-cased, absent children leave defaults, and malformed attributes fail.
 */
using System;
using System.Xml;
using Valvidor.WebSiteWatcher.Config;
using Xunit;

namespace Valvidor.WebSiteWatcher.Tests
{
	public class ModuleConfigTests
	{
		private static ModuleSettings Read(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			// Only the section element is supplied, and the parent and context arguments are null;
			// the result of Create is cast to ModuleSettings.
			return (ModuleSettings)new ModuleConfig().Create(null, null, document.DocumentElement);
		}

		[Fact]
		public void FullSectionIsReadWithEntriesLowerCased()
		{
			ModuleSettings settings = Read(
				"<valvidor.webSiteWatcher isUsed=\"true\">" +
				"  <webSite isBlocked=\"true\" redirectUrl=\"~/down.html\">" +
				"    <blockFolders redirectUrl=\"~/folderdown.html\"><folder>/Reports/</folder><folder>/ARCHIVE/</folder></blockFolders>" +
				"    <blockPages redirectUrl=\"~/pagedown.html\"><page>Closed.html</page></blockPages>" +
				"  </webSite>" +
				"</valvidor.webSiteWatcher>");

			Assert.True(settings.IsUsed);
			Assert.True(settings.IsWebSiteBlocked);
			Assert.Equal("~/down.html", settings.WebsiteDownUrl);
			Assert.Equal("~/folderdown.html", settings.FolderDownUrl);
			Assert.Equal("~/pagedown.html", settings.PageDownUrl);
			// Folder and page entries come back lower-cased, so "/ARCHIVE/" is expected as
			// "/archive/" and "Closed.html" as "closed.html".
			Assert.Equal(new[] { "/reports/", "/archive/" }, settings.BlockedFolders);
			Assert.Equal(new[] { "closed.html" }, settings.BlockedPages);
		}

		[Fact]
		public void MissingChildrenLeaveListsNullAndUrlsEmpty()
		{
			ModuleSettings bare = Read(
				"<valvidor.webSiteWatcher isUsed=\"false\"><webSite isBlocked=\"false\" redirectUrl=\"~/down.html\" /></valvidor.webSiteWatcher>");
			Assert.False(bare.IsUsed);
			// Without blockFolders or blockPages children, the lists stay null rather than empty,
			// and their redirect URLs become the empty string.
			Assert.Null(bare.BlockedFolders);
			Assert.Null(bare.BlockedPages);
			Assert.Equal(string.Empty, bare.FolderDownUrl);
			Assert.Equal(string.Empty, bare.PageDownUrl);

			ModuleSettings noFolders = Read(
				"<valvidor.webSiteWatcher isUsed=\"true\"><webSite isBlocked=\"false\" redirectUrl=\"~/down.html\">" +
				"<blockFolders redirectUrl=\"~/folderdown.html\" /><blockPages redirectUrl=\"~/pagedown.html\"><page>closed.html</page></blockPages>" +
				"</webSite></valvidor.webSiteWatcher>");
			// An empty blockFolders element still yields a null list, while the populated
			// blockPages sibling is read normally.
			Assert.Null(noFolders.BlockedFolders);
			Assert.Equal(new[] { "closed.html" }, noFolders.BlockedPages);
		}

		[Fact]
		public void MalformedSectionsThrow()
		{
			// A missing isUsed attribute surfaces as a NullReferenceException.
			Assert.Throws<NullReferenceException>(() => Read(
				"<valvidor.webSiteWatcher><webSite isBlocked=\"false\" redirectUrl=\"~/down.html\" /></valvidor.webSiteWatcher>"));
			// "yes" is not accepted as a boolean for isBlocked and raises FormatException.
			Assert.Throws<FormatException>(() => Read(
				"<valvidor.webSiteWatcher isUsed=\"true\"><webSite isBlocked=\"yes\" redirectUrl=\"~/down.html\" /></valvidor.webSiteWatcher>"));
			// Once blockFolders is present, blockPages must be too; a lone blockFolders element
			// throws NullReferenceException.
			Assert.Throws<NullReferenceException>(() => Read(
				"<valvidor.webSiteWatcher isUsed=\"true\"><webSite isBlocked=\"false\" redirectUrl=\"~/down.html\">" +
				"<blockFolders redirectUrl=\"~/folderdown.html\" /></webSite></valvidor.webSiteWatcher>"));
		}
	}
}
