/*
 * An ASP.NET HTTP module that reads the valvidor.webSiteWatcher configuration section at the start
 * of each request and may redirect that request. If the section marks the whole site blocked,
 * every request except the down page itself is sent to WebsiteDownUrl. Otherwise the lowercased
 * absolute URL is matched by substring against the blocked folder and page lists, and a hit
 * redirects to the matching down page. Init must run first so that the BeginRequest handler is
 * attached, and no state is kept between requests.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Configuration;
using Valvidor.WebSiteWatcher.Config;

namespace Valvidor.WebSiteWatcher.Business
{
    public class WebSiteWatcherModule : IHttpModule
    {
        public WebSiteWatcherModule()
        {
        }

        public void Dispose()
        {
        }

        public void Init(HttpApplication application)
        {
            try
            {
                application.BeginRequest += new EventHandler(OnBeginRequest);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void OnBeginRequest(object sender, EventArgs args)
        {
            try
            {
                string requestedFile = string.Empty;
                HttpContext context = HttpContext.Current;
                ModuleSettings settings = null;
                bool isBlockedFolder = false;
                bool isBlockedPage = false;

                settings = (ModuleSettings)ConfigurationManager.GetSection("valvidor.webSiteWatcher");
                // The full URL is lowercased with its query string included, so only lowercase
                // list entries can match, and text in the query alone can trigger a block.
                requestedFile = context.Request.Url.AbsoluteUri.ToLower();

                if (settings.IsUsed)
                {
                    if (settings.IsWebSiteBlocked)
                    {
                        string downUrl = settings.WebsiteDownUrl;
                        // Stripping the tilde turns "~/down.aspx" into "/down.aspx" so it can be
                        // found inside the requested path; without this check the down page would
                        // keep redirecting to itself.
                        downUrl = downUrl.Replace("~", "");
                        string requestedPath = context.Request.Url.GetLeftPart(UriPartial.Path).ToLower();
                        if (!requestedPath.Contains(downUrl.ToLower()))
                        {
                            // Passing false keeps the response from being ended abruptly, and
                            // CompleteRequest then skips the rest of the pipeline, including the
                            // page handler.
                            context.Response.Redirect(settings.WebsiteDownUrl, false);
                            context.ApplicationInstance.CompleteRequest();
                        }
                    }
                    else
                    {
                        isBlockedFolder = CheckBlockedItems(requestedFile, settings.BlockedFolders);
                        if (isBlockedFolder)
                        {
                            // CompleteRequest skips the page's handler but not the rest of this
                            // method, so a request matching both lists ends up redirected to
                            // PageDownUrl, the last redirect set.
                            context.Response.Redirect(settings.FolderDownUrl, false);
                            context.ApplicationInstance.CompleteRequest();
                        }

                        isBlockedPage = CheckBlockedItems(requestedFile, settings.BlockedPages);

                        if (isBlockedPage)
                        {
                            context.Response.Redirect(settings.PageDownUrl, false);
                            context.ApplicationInstance.CompleteRequest();
                        }
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }

        }

        private bool CheckBlockedItems(string requestedFile, List<string> blockedItems)
        {
            try
            {
                bool isBlocked = false;

                // A null list means nothing in that category is blocked.
                if (blockedItems != null)
                {
                    foreach (string item in blockedItems)
                    {
                        // The first matching entry ends the loop; an empty entry matches every
                        // URL, because every string contains the empty string.
                        if (requestedFile.Contains(item))
                        {
                            isBlocked = true;
                            break;
                        }
                    }
                }

                return isBlocked;
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
