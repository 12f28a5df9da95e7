/*
 * Creates Microsoft Graph mail folders in the target mailbox for mbox folder paths, refreshes the
 * target token and builds the Graph client, counts the items in an mbox file for progress, and
 * creates PST files. CreateDefaultFolderOut maps a path to a well-known folder through
 * ResolveWellKnownFolderId, then CreateFolderPath walks the remaining segments and creates each
 * missing one with CreateFolderByName, which falls back to the FindFolderOut name search. Folder
 * IDs are shared across calls in CaseInsensitiveCache, guarded by SyncLock and keyed by
 * BuildCacheKey. Every Graph call goes through ConstantsDll.graphClientTar, which
 * CreateMSGraphObjTar replaces after RefreshOTar gets a token.
 */
using System;
using System.IO;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Aspose.Email.Storage.Mbox;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
        // Key makes the cache correct even if a remote profile ever runs more than once in a process.
        private static string BuildCacheKey(string remotePath) =>
            (ConstantsDll.resultTar?.Account?.HomeAccountId?.Identifier ?? string.Empty)
            + "|" + remotePath;

        /// <summary>
        /// Creates the path from the mailbox top level: an empty root ID posts to top-level
        /// folders, and an empty root path makes cache keys plain cumulative names, e.g.
        /// "Archive/2020" caches "&lt;account&gt;|Archive" then "&lt;account&gt;|Archive/2020".
        /// </summary>
        public string CreateFolderOut(string dir)
        {
            return CreateFolderPath(string.Empty, string.Empty, dir);
        }


        /// <summary>
        /// Maps the mbox folder path to a well-known mailbox folder where possible and
        /// creates the remaining subfolders beneath it; other folders are created by path.
        /// </summary>
        public string CreateDefaultFolderOut(string folderPath)
        {
            string remainder;
            // remainder receives the part of the path that is created beneath the mapped folder.
            DefaultMailFolder wellKnown = MboxFolderMapping.MapToDefault(folderPath, out remainder);

            if (wellKnown != DefaultMailFolder.None)
            {
                string wkName = MboxFolderMapping.WellKnownName(wellKnown);

                // Only looks the folder up; if it cannot be resolved, nothing is created under the
                // well-known name.
                string nativeId = ResolveWellKnownFolderId(wkName);
                if (!string.IsNullOrEmpty(nativeId))
                {
                    // With no remainder the well-known folder itself is the target; otherwise
                    // wkName becomes the cache root, so keys read like "::wk::inbox/Sub".
                    return string.IsNullOrEmpty(remainder)
                        ? nativeId
                        : CreateFolderPath(nativeId, wkName, remainder);
                }

                // Well-known folder doesn't exist (or isn't resolvable) => nest the
                // matching display name under it rather than failing outright
                remainder = MboxFolderMapping.JoinFolderPath(MboxFolderMapping.DisplayName(wellKnown), remainder);
            }

            // Reached for unmapped paths and for unresolvable well-known folders; an empty
            // remainder falls back to the mbox root folder name from EmailCommonLib.
            return CreateFolderOut(string.IsNullOrEmpty(remainder) ? EmailCommonLib.GetMBoxRootFolder() : remainder);
        }


        /// <summary>
        /// Resolve a Graph well-known folder name ("inbox", "sentitems", ...) to the
        /// tenant's actual folder ID WITHOUT creating anything. Resolved IDs are cached per run.
        /// </summary>
        private string ResolveWellKnownFolderId(string wellKnownName)
        {
            // The "::wk::" prefix keeps well-known entries apart from a user-created top-level
            // folder of the same name, whose key has no prefix.
            string key = BuildCacheKey("::wk::" + wellKnownName);

            // The lock covers only cache access and the Graph call runs outside it, so two threads
            // may both fetch; each then writes the same ID.
            lock (SyncLock)
            {
                if (CaseInsensitiveCache.TryGetValue(key, out var cached))
                    return cached;
            }

            try
            {
                // Blocking on GetAwaiter().GetResult() lets exceptions reach the catch below
                // without an AggregateException wrapper.
                var folder = ExecuteWithRetryAsync(
                    () => ConstantsDll.graphClientTar.Me.MailFolders[wellKnownName].GetAsync(),
                    "ResolveNativeFolderOut").GetAwaiter().GetResult();

                // Only a non-empty ID is cached; failures are not remembered, so a later call
                // tries Graph again.
                if (folder != null && !string.IsNullOrEmpty(folder.Id))
                {
                    lock (SyncLock)
                        CaseInsensitiveCache[key] = folder.Id;
                    return folder.Id;
                }
            }
            catch (Exception oEx)
            {
                LogDll.WriteErrorLog(
                    "Error# " + string.Format(ConstantsDll.One, oEx) +
                    " - ResolveNativeFolderOut, well-known folder '" + wellKnownName +
                    "' not resolvable");
            }

            // Empty tells CreateDefaultFolderOut to fall back to creating a folder by display
            // name.
            return string.Empty;
        }

        /// <summary>
        /// Create a folder path under a known root folder, reusing cached folder IDs.
        /// </summary>
        private string CreateFolderPath(string rootFolderId, string rootRemotePath, string folderPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(folderPath))
                    return string.Empty;

                // RemoveEmptyEntries drops doubled, leading and trailing slashes: "/A//B/" gives
                // "A" and "B".
                string[] segments = folderPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string currentId = rootFolderId;
                // Prefixing with "::wk::" makes child keys extend the same key that
                // ResolveWellKnownFolderId caches for the root.
                string currentRemotePath = rootRemotePath.Length > 0 ? "::wk::" + rootRemotePath : string.Empty;

                foreach (string segment in segments)
                {
                    string name = segment.Trim();
                    if (name.Length == 0) continue;

                    // The key is the cumulative path, so the same name under different parents
                    // gets its own cached ID.
                    currentRemotePath = currentRemotePath.Length == 0 ? name : currentRemotePath + "/" + name;
                    string pathKey = BuildCacheKey(currentRemotePath);

                    lock (SyncLock)
                    {
                        // A cache hit skips the Graph call and moves the parent ID one level down.
                        if (CaseInsensitiveCache.TryGetValue(pathKey, out var c))
                        {
                            currentId = c;
                            continue;
                        }
                    }

                    // An empty currentId creates the folder at the mailbox top level.
                    string idNow = CreateFolderByName(name, currentId);
                    if (string.IsNullOrEmpty(idNow))
                    {
                        LogDll.WriteErrorLog("Info#CreateFolderOut - Folder " + currentRemotePath + " Not Created");
                        // One failed segment abandons the whole path; IDs already cached for
                        // earlier segments stay cached.
                        return string.Empty;
                    }

                    lock (SyncLock)
                        CaseInsensitiveCache[pathKey] = idNow;
                    currentId = idNow;
                }
                // If every segment trims to nothing, e.g. "/ /", the loop creates nothing and the
                // root folder ID itself is returned.
                return currentId;
            }
            catch (Exception oEx)
            {
                LogDll.WriteErrorLog("Error# " + string.Format(ConstantsDll.One, oEx) + " - CreateFolderOut");
                return string.Empty;
            }
        }


        /// <summary>
        /// Posts a new folder under the given parent; when the post throws or returns no ID, a
        /// folder of the same name already under that parent is found and its ID reused.
        /// </summary>
        private string CreateFolderByName(string dir, string folderId)
        {
            var mailFolder = new MailFolder
            {
                DisplayName = dir,
                IsHidden = false,
            };

            try
            {
                // The parent ID passes through MboxFolderMapping.WellKnownToLower before it is
                // used as the request path segment.
                var result = ExecuteWithRetryAsync(
                    () => string.IsNullOrWhiteSpace(folderId)
           ? ConstantsDll.graphClientTar.Me.MailFolders.PostAsync(mailFolder)
           : ConstantsDll.graphClientTar.Me.MailFolders[MboxFolderMapping.WellKnownToLower(folderId)].ChildFolders.PostAsync(mailFolder),
                    "CreateChildFolderOut").GetAwaiter().GetResult();

                if (result != null)
                {
                    if (!string.IsNullOrEmpty(result.Id))
                    {
                        return result.Id;
                    }
                }
            }
            catch (Exception oEx)
            {
                string strMessage = string.Format(ConstantsDll.One, oEx);
                // An exception text that tells of a user not found is treated as a missing user;
                // it returns empty without falling back to a folder search.
                if (strMessage.IndexOf(" user with ID ", StringComparison.OrdinalIgnoreCase) != -1
                    && strMessage.IndexOf("was not found.", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    LogDll.WriteErrorLog("Error# " + strMessage + " - CreateChildFolderOut : So mail will be send to top level folder");
                    return (string.Empty);
                }
            }
            // Reached after any other exception or an empty response, so an existing folder of
            // this name is reused.
            MailFolder oMailFolder = FindFolderOut(dir, folderId);
            if (oMailFolder != null)
            {
                return oMailFolder.Id;
            }
           LogDll.WriteErrorLog("Info#CreateChildFolderOut - Folder " + dir + " Not Created");
            return (string.Empty);

        }
        /// <summary>
        /// Returns the first folder whose trimmed display name equals the trimmed dir ignoring
        /// case, so " Projects " matches "projects"; returns null on no match or on any error.
        /// </summary>
        public Microsoft.Graph.Models.MailFolder FindFolderOut(string dir, string folderID)
        {
            try
            {
                MailFolderCollectionResponse oMailFolderCollResp = ExecuteWithRetryAsync(
         () => string.IsNullOrWhiteSpace(folderID)
            ? ConstantsDll.graphClientTar.Me.MailFolders.GetAsync()
            : ConstantsDll.graphClientTar.Me.MailFolders[folderID].ChildFolders.GetAsync(),
         "FindFolderOut").GetAwaiter().GetResult();

                while (oMailFolderCollResp != null && oMailFolderCollResp.Value != null)
                {
                    string strTrimmedDir = (dir ?? string.Empty).Trim();

                    // Client-side EXACT match on DisplayName ONLY.
                    foreach (var mailFolder in oMailFolderCollResp.Value)
                    {
                        if (string.Equals(strTrimmedDir, mailFolder.DisplayName?.Trim(),
                            StringComparison.OrdinalIgnoreCase))
                            return mailFolder;
                    }

                    // Page through standard mail folders if several were returned.
                    if (string.IsNullOrEmpty(oMailFolderCollResp.OdataNextLink))
                        break;
                    // Copied to a local so the lambda captures this page's link and not a later
                    // one.
                    string nextLink = oMailFolderCollResp.OdataNextLink;
                    // Uses the same top-level or child branch as the first request so paging stays
                    // on one collection.
                    oMailFolderCollResp = ExecuteWithRetryAsync(
                        () => string.IsNullOrWhiteSpace(folderID)
            ? ConstantsDll.graphClientTar.Me.MailFolders.WithUrl(nextLink).GetAsync()
            : ConstantsDll.graphClientTar.Me.MailFolders[folderID].ChildFolders.WithUrl(nextLink).GetAsync(),
                        "FindFolderOut - NextLink").GetAwaiter().GetResult();
                }
            }
            catch (Exception oEx)
            {
                string strMessage = string.Format(ConstantsDll.One, oEx);
                LogDll.WriteErrorLog("Error# " + strMessage + " - FindFolderOut");
            }

            return null;
        }
        /// <summary>
        /// Refresh Target Access token details
        /// </summary>
        /// <returns></returns>
        public bool RefreshOTar()
        {
            // RefreshGraphTarToken sets the flag to 1 when it finishes, which ends the one-second
            // polling loop below.
            ConstantsDll.iAsyncThreadRet = 0;
            try
            {
                RefreshGraphTarToken(""); // no impact, not used in there
            }
            catch
            {
            }
            //Wait for Token generation to complete
            while (ConstantsDll.iAsyncThreadRet == 0)
            {
                System.Threading.Thread.Sleep(1000); //Wait 1 Second
            }

            // Success is judged only by an access token on resultTar; only then is the Graph
            // client rebuilt to use it.
            if ((ConstantsDll.resultTar == null) || (ConstantsDll.resultTar.AccessToken == null))
            {
                return false;
            }

            CreateMSGraphObjTar();
            return true;
        }
        /// <summary>
        /// To refresh token. 
        /// </summary>
        /// <returns></returns>
        public void RefreshGraphTarToken(string strUserEmailAdd)
        {
            try
            {
                var accessParams = new AccessParameters();
                accessParams.TenantId = ConstantsDll.DT;
                accessParams.ClientId = ConstantsDll.DC;
                accessParams.ClientSecret = ConstantsDll.TC;
                accessParams.UserId = "";
                ConstantsDll.tokenProviderTar.GetRefreshAccessTokenAsync();

            }
            catch (Exception oEx)
            {
                string strMessage = string.Format(ConstantsDll.One, oEx);
                LogDll.WriteErrorLog("Error# " + strMessage + " - RefreshGraphTarToken - M365");
            }
            // Set whether or not the refresh threw, so RefreshOTar's wait loop ends in both cases.
            ConstantsDll.iAsyncThreadRet = 1;
        }
        /// <summary>
        /// To get folder ID from respective days folder name.
        /// </summary>
        /// <param name="FolderName"></param>
        /// <returns></returns>
        public string GetFolderID(string FolderName, string RootID)
        {
            // A null root searches top-level folders; no match returns an empty string rather than
            // null.
            return FindFolderOut(FolderName, RootID == null ? String.Empty : RootID)?.Id ?? string.Empty;
        }

        /// <summary>
        /// To create Graph Object
        /// </summary>
        public void CreateMSGraphObjTar()
        {
            try
            {
                // The 20-minute timeout applies to every request made by the client built here.
                var httpClient = GraphClientFactory.Create(GraphClientFactory.CreateDefaultHandlers());
                httpClient.Timeout = TimeSpan.FromMinutes(20);
                // The token goes only to the allowed host: the Graph address of the settings.
                string apiUrl = new AccessParameters().ApiUrl;
                // Requests go to ApiUrl plus "/v1.0"; if construction throws, graphClientTar keeps
                // its previous value.
                ConstantsDll.graphClientTar = new GraphServiceClient(httpClient, new Microsoft.Graph.Authentication.AzureIdentityAuthenticationProvider(
                    new RefreshingTokenCredentialTar(), new[] { new Uri(apiUrl).Host }, null, true), apiUrl + "/v1.0");
            }
            catch (Exception oEx)
            {
                string strMessage = string.Format(ConstantsDll.One, oEx);
                LogDll.WriteErrorLog("Error# " + strMessage + " - CreateMSGraphObj - M365");
            }
        }
        /// <summary>
        /// Get Total Mails Count
        /// </summary>
        /// <returns></returns>
        public void GetTotalMailsCount()
        {
            // ConstantsDll.iFileCount picks the current mbox file in inputListFin and the slot in
            // TotMailCountList.
            int iProcessedFilePathCount = ConstantsDll.iFileCount;
            MboxrdStorageReader oMboxrdStorageReader = null;
            FileStream oFileStream = null;
            MboxLoadOptions oMboxLoadOptions = new MboxLoadOptions();
            int iTotMailCount = 0;
            try
            {
                oFileStream = new FileStream(@ConstantsDll.inputListFin[iProcessedFilePathCount], FileMode.Open, FileAccess.Read);
                oMboxrdStorageReader = new MboxrdStorageReader(oFileStream, oMboxLoadOptions);
            }
            catch (Exception oEx)
            {
                string strMessage = string.Format(ConstantsDll.One, oEx);
                LogDll.WriteErrorLog("Error# " + strMessage + " - GetTotalMailsCount - Intitialization Error");
                oFileStream?.Close();
                // An open failure records zero mails and returns before progress values are
                // touched.
                ConstantsDll.iTotalMailCount = 0;
                return;
            }
            iTotMailCount = 0;
            try
            {
                iTotMailCount = oMboxrdStorageReader.GetTotalItemsCount();
                ConstantsDll.TotMailCountList[iProcessedFilePathCount] = iTotMailCount;
                ConstantsDll.iTotalMailCount = iTotMailCount;
            }
            catch (Exception oEx)
            {
                string strMessage = string.Format(ConstantsDll.One, oEx);
                LogDll.WriteErrorLog("Error# " + strMessage + " - GetTotalMailsCount");
                // iTotMailCount is still 0 here when counting threw, so the total is recorded as
                // zero.
                ConstantsDll.iTotalMailCount = iTotMailCount;
            }

            // Reader is disposed before its underlying stream is closed.
            oMboxrdStorageReader.Dispose();
            oFileStream.Close();

            if (ConstantsDll.iTotalMailCount <= 0)
            {
                ConstantsDll.IntermediateProgressValue = 0;
            }
            else
            {
                // Gives each mail's share of the file's progress: a ProgressValue of 100 over 50
                // mails gives 2 per mail.
                ConstantsDll.IntermediateProgressValue = (ConstantsDll.ProgressValue / ConstantsDll.iTotalMailCount);
            }
            // Credits mails already exported at the per-mail rate, e.g. 10 exported at 2 each adds
            // 20.
            ConstantsDll.IntermediateProgress = ConstantsDll.IntermediateProgress + (ConstantsDll.IntermediateProgressValue * ConstantsDll.iExportedMailCount);
        }

        public bool CreatePstFile(string strDestFilePath, ref string strDestFile, ref Aspose.Email.Storage.Pst.PersonalStorage PSObj, string strDateTime)
        {
            // Picks the first unused name: "out.pst", then "out(1).pst", "out(2).pst" and so on.
            int iFileCount = 1;
            try
            {
                strDestFile = strDestFilePath + ".pst";
                while (File.Exists(strDestFile))
                {
                    strDestFile = strDestFilePath + "(" + iFileCount.ToString() + ").pst";
                    iFileCount = iFileCount + 1;
                }
            }
            catch (Exception oEx)
            {
                string strMessage = string.Format(ConstantsDll.One, oEx);
                LogDll.WriteErrorLog("Error# " + strMessage + " - one thread of OneExport.GetPSTFileById");
                return false;
            }
            try
            {
                // The store is Unicode format and its display name is set to strDateTime; the
                // chosen path goes back through strDestFile.
                PSObj = Aspose.Email.Storage.Pst.PersonalStorage.Create(strDestFile, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);
                PSObj.Store.ChangeDisplayName(strDateTime);
            }
            catch (Exception oEx)
            {
                string strMessage = string.Format(ConstantsDll.One, oEx);
                LogDll.WriteErrorLog("Error# " + strMessage + " - PSTOpen OneExport.GetPSTFileById");
                // On failure PSObj is left unassigned by this method and false is returned.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disposes any open storage before creating a new one at strDestFile, without the
        /// free-name search CreatePstFile does.
        /// </summary>
        public bool CreatePstFileWithFolder(ref Aspose.Email.Storage.Pst.PersonalStorage PSObj, string strDestFile, string strDateTime, ref Aspose.Email.Storage.Pst.FolderInfo folderInfo, string tmp)
        {
            try
            {
                if (PSObj != null)
                {
                    PSObj.Dispose();
                }
                PSObj = Aspose.Email.Storage.Pst.PersonalStorage.Create(strDestFile, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);
                PSObj.Store.ChangeDisplayName(strDateTime);
                // The new top-level subfolder named tmp is handed back through folderInfo for
                // messages to be added to.
                folderInfo = PSObj.RootFolder.AddSubFolder(tmp);
            }
            catch (Exception oEx)
            {
                string strMessage = string.Format(ConstantsDll.One, oEx);
                LogDll.WriteErrorLog("Error# " + strMessage + " - two thread of AddSubFolder OneExport.GetPSTFileById");
                return false;
            }
            return true;
        }
    }
}
