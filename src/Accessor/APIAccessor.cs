/*
 * Chooses which server pair the app talks to and makes the two HTTP calls that fetch work and send
 * results back. Up to four priority tiers of base URLs for API 1 and API 2 are read lazily from
 * Settings. The processing handler builds download URLs from the API 1 base, while GetFileSlot and
 * UpdateFileResult call endpoints under the API 2 base. GetFileSlot starts each poll at priority
 * 1. After a failed request, an exception, or (with priority polling on) an empty batch, it calls
 * SetNextAPI2URL and retries itself, so later UpdateFileResult posts go to the pair left selected.
 * All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Common;
using Newtonsoft.Json;
using OCRReaderDesktopApp.Helpers;
using OCRReaderDesktopApp.Model;
using Windows.Storage;

namespace OCRReaderDesktopApp.Accessor
{
    class APIAccessor
    {
        /// <summary>
        /// Per-tier base URLs, cached from Settings on first non-empty read; SetNextAPI2URL treats
        /// a tier as configured only when both its API 1 and API 2 entries are non-empty.
        /// </summary>
        private static string _API1BaseURL_Prio1 = null;
        private static string _API1BaseURL_Prio2 = null;
        private static string _API1BaseURL_Prio3 = null;
        private static string _API1BaseURL_Prio4 = null;

        private static string _API2BaseURL_Prio1 = null;
        private static string _API2BaseURL_Prio2 = null;
        private static string _API2BaseURL_Prio3 = null;
        private static string _API2BaseURL_Prio4 = null;

        /// <summary>
        /// The pair currently in use; GetFileSlot resets it to priority 1 and SetNextAPI2URL moves
        /// it between tiers.
        /// </summary>
        private static string _API1BaseURLToUse = null;
        private static string _API2BaseURLToUse = null;

        /// <summary>
        /// Highest fallback tier reached during the current poll; while the selection is back on
        /// priority 1, this value tells SetNextAPI2URL which tier to try next.
        /// </summary>
        private static string _LastAPI2URLUsed = null;

        private static string _GetFileSlotPath = null;
        private static string _UpdateFileParseResultPath = null;

        public static string API1BaseURL_Prio1
        {
            get
            {
                // The setting is cached only once it is non-empty, so an empty value is read from
                // Settings again on every access; the other tier and path getters below follow the
                // same pattern.
                if (string.IsNullOrEmpty(_API1BaseURL_Prio1))
                {
                    _API1BaseURL_Prio1 = Settings.API1BaseURL_Prio1;
                }
                return _API1BaseURL_Prio1;
            }
        }

        public static string API1BaseURL_Prio2
        {
            get
            {
                if (string.IsNullOrEmpty(_API1BaseURL_Prio2))
                {
                    _API1BaseURL_Prio2 = Settings.API1BaseURL_Prio2;
                }
                return _API1BaseURL_Prio2;
            }
        }

        public static string API1BaseURL_Prio3
        {
            get
            {
                if (string.IsNullOrEmpty(_API1BaseURL_Prio3))
                {
                    _API1BaseURL_Prio3 = Settings.API1BaseURL_Prio3;
                }
                return _API1BaseURL_Prio3;
            }
        }

        public static string API1BaseURL_Prio4
        {
            get
            {
                if (string.IsNullOrEmpty(_API1BaseURL_Prio4))
                {
                    _API1BaseURL_Prio4 = Settings.API1BaseURL_Prio4;
                }
                return _API1BaseURL_Prio4;
            }
        }

        public static string API2BaseURL_Prio1
        {
            get
            {
                if (string.IsNullOrEmpty(_API2BaseURL_Prio1))
                {
                    _API2BaseURL_Prio1 = Settings.API2BaseURL_Prio1;
                }
                return _API2BaseURL_Prio1;
            }
        }

        public static string API2BaseURL_Prio2
        {
            get
            {
                if (string.IsNullOrEmpty(_API2BaseURL_Prio2))
                {
                    _API2BaseURL_Prio2 = Settings.API2BaseURL_Prio2;
                }
                return _API2BaseURL_Prio2;
            }
        }

        public static string API2BaseURL_Prio3
        {
            get
            {
                if (string.IsNullOrEmpty(_API2BaseURL_Prio3))
                {
                    _API2BaseURL_Prio3 = Settings.API2BaseURL_Prio3;
                }
                return _API2BaseURL_Prio3;
            }
        }

        public static string API2BaseURL_Prio4
        {
            get
            {
                if (string.IsNullOrEmpty(_API2BaseURL_Prio4))
                {
                    _API2BaseURL_Prio4 = Settings.API2BaseURL_Prio4;
                }
                return _API2BaseURL_Prio4;
            }
        }

        public static string API1BaseURLToUse
        {
            get
            {
                // A null or empty selection, including the one SetNextAPI2URL leaves after
                // exhausting every tier, reads back as the priority 1 URL, so this is empty only
                // when priority 1 itself is empty.
                if (string.IsNullOrEmpty(_API1BaseURLToUse))
                {
                    _API1BaseURLToUse = API1BaseURL_Prio1;
                }
                return _API1BaseURLToUse;
            }
            set
            {
                _API1BaseURLToUse = value;
            }
        }

        public static string API2BaseURLToUse
        {
            get
            {
                if (string.IsNullOrEmpty(_API2BaseURLToUse))
                {
                    _API2BaseURLToUse = API2BaseURL_Prio1;
                }
                return _API2BaseURLToUse;
            }
            set
            {
                _API2BaseURLToUse = value;
            }
        }

        public static string LastAPI2URLUsed
        {
            get
            {
                return _LastAPI2URLUsed;
            }
            set
            {
                _LastAPI2URLUsed = value;
            }
        }

        /// <summary>
        /// Endpoint paths are appended straight onto the API 2 base with no separator, so any slash
        /// between base and path has to come from the settings themselves.
        /// </summary>
        private static string GetFileSlotPath
        {
            get
            {
                if (string.IsNullOrEmpty(_GetFileSlotPath))
                {
                    _GetFileSlotPath = Settings.GetFileSlotAPIPath;
                }
                return _GetFileSlotPath;
            }
        }

        private static string UpdateFileParseResultPath
        {
            get
            {
                if (string.IsNullOrEmpty(_UpdateFileParseResultPath))
                {
                    _UpdateFileParseResultPath = Settings.UpdateParsedResultsAPIPath;
                }
                return _UpdateFileParseResultPath;
            }
        }

        /// <summary>
        /// Passing false starts a fresh poll at priority 1, while passing true advances to the next
        /// tier first. Returns the deserialized batch, or an empty list once SetNextAPI2URL has no
        /// tier left. Exceptions raised inside the try are logged and turned into a retry on the
        /// next tier instead of reaching the caller.
        /// </summary>
        public static async Task<List<FileDetailsModel>> GetFileSlot(bool isCalledRecursively)
        {
            try
            {
                bool retryAvailable = true;
                if (isCalledRecursively)
                {
                    Logger.WriteInformationLog("Called recursively");
                    retryAvailable = SetNextAPI2URL();
                }
                else
                {
                    Logger.WriteInformationLog("Not called recursively. Setting the priority 1 urls for using.");
                    // Reset so that every fresh poll tries priority 1 first and the fallback
                    // sequence starts again from the beginning.
                    API1BaseURLToUse = API1BaseURL_Prio1;
                    API2BaseURLToUse = API2BaseURL_Prio1;
                    LastAPI2URLUsed = null;
                }

                if (!retryAvailable)
                {
                    Logger.WriteInformationLog("Exhausted all the API urls returning empty results");
                    return new List<FileDetailsModel>();
                }

                string clientId = Settings.ClientId;
                using (HttpClient client = new HttpClient())
                {
                    Logger.WriteInformationLog("Using the API 1 url: " + API1BaseURLToUse + " API 2 url: " + API2BaseURLToUse);
                    // The query carries this client's id and the engine type name, which for this
                    // enum value is Azure.
                    Uri getTopUploadSlot = new Uri(API2BaseURLToUse + GetFileSlotPath + "?processingClientID=" + clientId + "&EngineType=" + EngineType.Azure.ToString());
                    HttpResponseMessage response = await client.GetAsync(getTopUploadSlot);
                    if (response.IsSuccessStatusCode)
                    {
                        List<FileDetailsModel> files = JsonConvert.DeserializeObject<List<FileDetailsModel>>(await response.Content.ReadAsStringAsync());
                        // With priority polling on, a null or empty batch counts like a failure
                        // and moves on to the next tier. With it off, the first successful answer
                        // is returned as is, even when it is empty, and a body of null comes back
                        // as null.
                        if (Settings.IsPriorityPollingEnabled)
                        {
                            if (files == null || files.Count == 0)
                            {
                                return await GetFileSlot(true);
                            }
                        }
                        return files;
                    }
                    else
                    {
                        Logger.WriteInformationLog("The response status code was not sucessful with the current API. Retrying with low priority api");
                        return await GetFileSlot(true);
                    }
                }
            }
            catch (Exception exc)
            {
                // Catches failures of this attempt only, such as a URI that cannot be parsed from
                // the configured strings or a network error; each recursive attempt has its own
                // handler.
                Logger.WriteErrorLog(exc);
                Logger.WriteInformationLog("Error occurred when accessing the server for file slot. API 1 url used: " + API1BaseURLToUse + ". API 2 url used: " + API2BaseURLToUse);
                Logger.WriteInformationLog("Retrying with low priority server");
                return await GetFileSlot(true);
            }
        }

        /// <summary>
        /// Posts the result model as JSON to the update endpoint under the currently selected API 2
        /// base, which is whichever server GetFileSlot last settled on. A non-success status throws
        /// from EnsureSuccessStatusCode; otherwise the method returns false, so callers can detect
        /// failure only through the exception.
        /// </summary>
        public static async Task<bool> UpdateFileResult(UpdateFileResultsModel updateFileResultModel, bool isSerializeFromFile)
        {
            using (HttpClient client = new HttpClient())
            {
                Uri updateFileURI = new Uri(API2BaseURLToUse + UpdateFileParseResultPath);
                (await client.PostAsync(updateFileURI, new StringContent(JsonConvert.SerializeObject(updateFileResultModel), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            }

            return false;
        }

        /// <summary>
        /// Advances the fallback sequence, which returns to priority 1 between each fallback tier.
        /// With all four tiers configured, GetFileSlot's attempts run P1, P2, P1, P3, P1, P4, P1,
        /// and the next call falls to the final branch and returns false. A tier with an empty API
        /// 1 or API 2 URL ends the sequence there; with only tiers 1 and 2 set, the order is P1,
        /// P2, P1, then false.
        /// </summary>
        private static bool SetNextAPI2URL()
        {
            // Branches 1, 3 and 5 leave priority 1 for the next tier and record it in
            // LastAPI2URLUsed. Branches 2, 4 and 6 return to priority 1 but keep LastAPI2URLUsed,
            // which is how the following call knows to go one tier further; the logged digit names
            // the branch taken.
            if (API2BaseURLToUse == API2BaseURL_Prio1 && string.IsNullOrEmpty(LastAPI2URLUsed) && !string.IsNullOrEmpty(API1BaseURL_Prio2) && !string.IsNullOrEmpty(API2BaseURL_Prio2))
            {
                Logger.WriteInformationLog("1");
                API1BaseURLToUse = API1BaseURL_Prio2;
                API2BaseURLToUse = API2BaseURL_Prio2;
                LastAPI2URLUsed = API2BaseURL_Prio2;
            }
            else if (!string.IsNullOrEmpty(API1BaseURL_Prio2) && !string.IsNullOrEmpty(API2BaseURL_Prio2) && API2BaseURLToUse == API2BaseURL_Prio2 && LastAPI2URLUsed == API2BaseURL_Prio2)
            {
                Logger.WriteInformationLog("2");
                API1BaseURLToUse = API1BaseURL_Prio1;
                API2BaseURLToUse = API2BaseURL_Prio1;
            }
            else if (API2BaseURLToUse == API2BaseURL_Prio1 && LastAPI2URLUsed == API2BaseURL_Prio2 && !string.IsNullOrEmpty(API1BaseURL_Prio3) && !string.IsNullOrEmpty(API2BaseURL_Prio3))
            {
                Logger.WriteInformationLog("3");
                API1BaseURLToUse = API1BaseURL_Prio3;
                API2BaseURLToUse = API2BaseURL_Prio3;
                LastAPI2URLUsed = API2BaseURL_Prio3;
            }
            else if (!string.IsNullOrEmpty(API1BaseURL_Prio3) && !string.IsNullOrEmpty(API2BaseURL_Prio3) && API2BaseURLToUse == API2BaseURL_Prio3 && LastAPI2URLUsed == API2BaseURL_Prio3)
            {
                Logger.WriteInformationLog("4");
                API1BaseURLToUse = API1BaseURL_Prio1;
                API2BaseURLToUse = API2BaseURL_Prio1;
            }
            else if (API2BaseURLToUse == API2BaseURL_Prio1 && LastAPI2URLUsed == API2BaseURL_Prio3 && !string.IsNullOrEmpty(API1BaseURL_Prio4) && !string.IsNullOrEmpty(API2BaseURL_Prio4))
            {
                Logger.WriteInformationLog("5");
                API1BaseURLToUse = API1BaseURL_Prio4;
                API2BaseURLToUse = API2BaseURL_Prio4;
                LastAPI2URLUsed = API2BaseURL_Prio4;
            }
            else if (!string.IsNullOrEmpty(API1BaseURL_Prio4) && !string.IsNullOrEmpty(API2BaseURL_Prio4) && API2BaseURLToUse == API2BaseURL_Prio4 && LastAPI2URLUsed == API2BaseURL_Prio4)
            {
                Logger.WriteInformationLog("6");
                API1BaseURLToUse = API1BaseURL_Prio1;
                API2BaseURLToUse = API2BaseURL_Prio1;
            }
            else
            {
                // Reached when no branch matches, for example on priority 1 after tier 4, or after
                // priority 1 when tier 2 is not configured. The selection is cleared, and the
                // ToUse getters read back priority 1 on their next access.
                Logger.WriteInformationLog("7");
                API1BaseURLToUse = null;
                API2BaseURLToUse = null;
                LastAPI2URLUsed = null;
                return false;
            }
            return true;
        }
    }
}
