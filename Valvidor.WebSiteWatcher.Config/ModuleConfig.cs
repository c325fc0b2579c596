/*
 * Parses a custom configuration section into a ModuleSettings object that tells whether the module
 * is on, whether the whole site is blocked, which folders and pages are blocked and where each
 * kind of block redirects. The framework calls ModuleConfig.Create with the section's XML node.
 * Create reads the attributes and child nodes, then passes every value to the ModuleSettings
 * constructor in one call. ModuleSettings exposes those values only through read-only properties.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace Valvidor.WebSiteWatcher.Config
{
	/// <summary>
	/// Holds the parsed values. The lists are null, not empty, when the config gave no entries, and
	/// the URLs stay empty strings when their nodes were not read.
	/// </summary>
	public class ModuleSettings
	{
		private bool isUsedValue = false;
		private bool isWebSiteBlockedValue = false;
		private List<string> blockedFoldersList = null;
		private List<string> blockedPagesList = null;
		private string websiteDownUrlValue = string.Empty;
		private string folderDownUrlValue = string.Empty;
		private string pageDownUrlValue = string.Empty;

		public ModuleSettings(bool isUsed,
			bool isWebSiteBlocked,
			List<string> folders,
			List<string> pages,
			string websiteDownUrl,
			string folderDownUrl,
			string pageDownUrl)
		{
			isUsedValue = isUsed;
			isWebSiteBlockedValue = isWebSiteBlocked;
			blockedFoldersList = folders;
			blockedPagesList = pages;
			websiteDownUrlValue = websiteDownUrl;
			folderDownUrlValue = folderDownUrl;
			pageDownUrlValue = pageDownUrl;
		}

		public bool IsUsed
		{
			get { return isUsedValue; }
		}

		public bool IsWebSiteBlocked
		{
			get { return isWebSiteBlockedValue; }
		}

		/// <summary>
		/// Returns the stored list itself, so callers share it. Its entries were lowercased by
		/// ModuleConfig.
		/// </summary>
		public List<string> BlockedFolders
		{
			get { return blockedFoldersList; }
		}

		public List<string> BlockedPages
		{
			get { return blockedPagesList; }
		}

		public string WebsiteDownUrl
		{
			get { return websiteDownUrlValue; }
		}


		public string FolderDownUrl
		{
			get { return folderDownUrlValue; }
		}


		public string PageDownUrl
		{
			get { return pageDownUrlValue; }
		}
	}


	public class ModuleConfig : IConfigurationSectionHandler
  {

    #region Implementation of IConfigurationSectionHandler


    /// <summary>
    /// Throws on a missing attribute or on a value Convert.ToBoolean cannot read, such as "yes".
    /// The catch rethrows the exception unchanged.
    /// </summary>
    public object Create(object parent, object configContext, XmlNode section)
    {
			try
			{
				#region -- declarations --


				#region -- xml nodes --

				XmlNode msNode = null;
				XmlNode fNode = null;
				XmlNode pNode = null;

				#endregion


				#region -- counts --

				int cntFolders = 0;
				int cntPages = 0;

				#endregion


				#region -- attribute value strings --

				bool isUsed = false;				
				bool isWebSiteBlocked = false;

				
				List<string> blockedFolders = null;
				List<string> blockedPages = null;

				string webSiteDownUrl = string.Empty;
				string folderDownUrl = string.Empty;
				string pageDownUrl = string.Empty;

				#endregion

			

				#endregion



				#region -- get information --

				isUsed = Convert.ToBoolean(section.Attributes["isUsed"].Value);

				// The site node is taken by position, whatever its name, so the first child must
				// carry isBlocked and redirectUrl.
				msNode = section.ChildNodes[0];
				isWebSiteBlocked = Convert.ToBoolean(msNode.Attributes["isBlocked"].Value);
				webSiteDownUrl = msNode.Attributes["redirectUrl"].Value;

				// Once this node has any child, both blockFolders and blockPages must exist and
				// have a redirectUrl, since their attributes are read without checks.
				if (msNode.HasChildNodes)
				{
					fNode = msNode.SelectSingleNode("blockFolders");
					folderDownUrl = fNode.Attributes["redirectUrl"].Value;
					pNode = msNode.SelectSingleNode("blockPages");
					pageDownUrl = pNode.Attributes["redirectUrl"].Value;


					if (fNode.HasChildNodes)
					{
						blockedFolders = new List<string>();
						cntFolders = fNode.ChildNodes.Count;
						// Entries are lowercased, so "/Admin/" becomes "/admin/", and matching
						// code must compare in lowercase.
						for (int i = 0; i < cntFolders; i++)
							blockedFolders.Add((fNode.ChildNodes[i].InnerText).ToLower());
					}


					if (pNode.HasChildNodes)
					{
						blockedPages = new List<string>();
						cntPages = pNode.ChildNodes.Count;
						for (int i = 0; i < cntPages; i++)
							blockedPages.Add((pNode.ChildNodes[i].InnerText).ToLower());
					}
				}

				#endregion					


				#region -- fill up settings object --

				ModuleSettings moduleSettings = new ModuleSettings(isUsed, 
					isWebSiteBlocked, 
					blockedFolders, 
					blockedPages, 
					webSiteDownUrl, 
					folderDownUrl, 
					pageDownUrl);

				#endregion

				return moduleSettings;
			}
			catch (Exception)
			{
				
				throw;
			}
			
		}

		#endregion

	}
}
