/*
 * Exposes the application's appSettings entries as static, lazily cached properties. Each getter
 * reads its key from ConfigurationManager.AppSettings on first use and keeps the value in a
 * private static field, so later reads skip the lookup. A string setting counts as loaded only
 * once it is non-empty, a numeric setting only once it is non-zero, and the two boolean settings
 * as soon as they are read. MaxImagePartSize is the only derived value: it is computed from
 * MaxImageSize and MaxOverlapSize, and OCRParser uses it as the vertical step between slices of a
 * large image. No locking is done, so concurrent first reads each load the same configuration
 * value.
 */
using System;
using System.Configuration;
namespace OCRReaderDesktopApp.Helpers
{
    internal static class Settings
    {
        #region Properties
        /// <summary>
        /// The client identifier
        /// </summary>
        private static string _ClientId;
        public static string ClientId
        {
            get
            {
                // The emptiness test doubles as the loaded flag, so an empty value is never cached
                // and is read again on each call.
                if (string.IsNullOrEmpty(_ClientId))
                {
                    // Load the settings in.
                    _ClientId = ConfigurationManager.AppSettings["clientId"];
                }
                return _ClientId;
            }
        }
        private static string _ClientRunningMode;
        /// <summary>
        /// runningMode is returned as an unparsed string, and callers interpret it.
        /// </summary>
        public static string ClientRunningMode
        {
            get
            {
                if (string.IsNullOrEmpty(_ClientRunningMode))
                {
                    // Load the settings in.
                    _ClientRunningMode = ConfigurationManager.AppSettings["runningMode"];
                }
                return _ClientRunningMode;
            }
        }
        private static string _MoreInfoURL;
        /// <summary>
        /// moreInfoURL is returned as stored; no format check is made here.
        /// </summary>
        public static string MoreInfoURL
        {
            get
            {
                if (string.IsNullOrEmpty(_MoreInfoURL))
                {
                    // Load the settings in.
                    _MoreInfoURL = ConfigurationManager.AppSettings["moreInfoURL"];
                }
                return _MoreInfoURL;
            }
        }
        private static string _LoggingMethod;
        /// <summary>
        /// loggingMethod is returned as text, so matching its value is left to the caller.
        /// </summary>
        public static string LoggingMethod
        {
            get
            {
                if (string.IsNullOrEmpty(_LoggingMethod))
                {
                    // Load the settings in.
                    _LoggingMethod = ConfigurationManager.AppSettings["loggingMethod"];
                }
                return _LoggingMethod;
            }
        }
        private static string _AllowedExtensions;
        /// <summary>
        /// allowedExtensions is returned as a single raw string. It is not split here, and it is
        /// independent of the fixed list in CommonMethods.IsValidExtension.
        /// </summary>
        public static string AllowedExtensions
        {
            get
            {
                if (string.IsNullOrEmpty(_AllowedExtensions))
                {
                    // Load the settings in.
                    _AllowedExtensions = ConfigurationManager.AppSettings["allowedExtensions"];
                }
                return _AllowedExtensions;
            }
        }
        private static string _OverlaySupportEnabled;
        /// <summary>
        /// overlaySupportEnabled stays a string, unlike IsPriorityPollingEnabled, so callers must
        /// parse it themselves.
        /// </summary>
        public static string OverlaySupportEnabled
        {
            get
            {
                if (string.IsNullOrEmpty(_OverlaySupportEnabled))
                {
                    // Load the settings in.
                    _OverlaySupportEnabled = ConfigurationManager.AppSettings["overlaySupportEnabled"];
                }
                return _OverlaySupportEnabled;
            }
        }

        private static string _DeleteImageAfterProcessing;
        /// <summary>
        /// deleteImageAfterProcessing is likewise returned as raw text and is not converted to
        /// bool.
        /// </summary>
        public static string DeleteImageAfterProcessing
        {
            get
            {
                if (string.IsNullOrEmpty(_DeleteImageAfterProcessing))
                {
                    // Load the settings in.
                    _DeleteImageAfterProcessing = ConfigurationManager.AppSettings["deleteImageAfterProcessing"];
                }
                return _DeleteImageAfterProcessing;
            }
        }

        private static string _CoolingPeriod;
        /// <summary>
        /// coolingPeriod is returned as text, with no unit or numeric check applied here.
        /// </summary>
        public static string CoolingPeriod
        {
            get
            {
                if (string.IsNullOrEmpty(_CoolingPeriod))
                {
                    // Load the settings in.
                    _CoolingPeriod = ConfigurationManager.AppSettings["coolingPeriod"];
                }
                return _CoolingPeriod;
            }
        }
        private static string _API1BaseURL_Prio1;
        /// <summary>
        /// Four API1 and four API2 base URL settings are read from keys ending in _prio1 through
        /// _prio4. Each is cached on its own under the same non-empty rule.
        /// </summary>
        public static string API1BaseURL_Prio1
        {
            get
            {
                if (string.IsNullOrEmpty(_API1BaseURL_Prio1))
                {
                    // Load the settings in.
                    _API1BaseURL_Prio1 = ConfigurationManager.AppSettings["api1BaseURL_prio1"];
                }
                return _API1BaseURL_Prio1;
            }
        }


        private static string _API1BaseURL_Prio2;
        public static string API1BaseURL_Prio2
        {
            get
            {
                if (string.IsNullOrEmpty(_API1BaseURL_Prio2))
                {
                    // Load the settings in.
                    _API1BaseURL_Prio2 = ConfigurationManager.AppSettings["api1BaseURL_prio2"];
                }
                return _API1BaseURL_Prio2;
            }
        }

        private static string _API1BaseURL_Prio3;
        public static string API1BaseURL_Prio3
        {
            get
            {
                if (string.IsNullOrEmpty(_API1BaseURL_Prio3))
                {
                    // Load the settings in.
                    _API1BaseURL_Prio3 = ConfigurationManager.AppSettings["api1BaseURL_prio3"];
                }
                return _API1BaseURL_Prio3;
            }
        }

        private static string _API1BaseURL_Prio4;
        public static string API1BaseURL_Prio4
        {
            get
            {
                if (string.IsNullOrEmpty(_API1BaseURL_Prio4))
                {
                    // Load the settings in.
                    _API1BaseURL_Prio4 = ConfigurationManager.AppSettings["api1BaseURL_prio4"];
                }
                return _API1BaseURL_Prio4;
            }
        }
        private static string _API2BaseURL_Prio1;
        public static string API2BaseURL_Prio1
        {
            get
            {
                if (string.IsNullOrEmpty(_API2BaseURL_Prio1))
                {
                    // Load the settings in.
                    _API2BaseURL_Prio1 = ConfigurationManager.AppSettings["api2BaseURL_prio1"];
                }
                return _API2BaseURL_Prio1;
            }
        }


        private static string _API2BaseURL_Prio2;
        public static string API2BaseURL_Prio2
        {
            get
            {
                if (string.IsNullOrEmpty(_API2BaseURL_Prio2))
                {
                    // Load the settings in.
                    _API2BaseURL_Prio2 = ConfigurationManager.AppSettings["api2BaseURL_prio2"];
                }
                return _API2BaseURL_Prio2;
            }
        }

        private static string _API2BaseURL_Prio3;
        public static string API2BaseURL_Prio3
        {
            get
            {
                if (string.IsNullOrEmpty(_API2BaseURL_Prio3))
                {
                    // Load the settings in.
                    _API2BaseURL_Prio3 = ConfigurationManager.AppSettings["api2BaseURL_prio3"];
                }
                return _API2BaseURL_Prio3;
            }
        }

        private static string _API2BaseURL_Prio4;
        public static string API2BaseURL_Prio4
        {
            get
            {
                if (string.IsNullOrEmpty(_API2BaseURL_Prio4))
                {
                    // Load the settings in.
                    _API2BaseURL_Prio4 = ConfigurationManager.AppSettings["api2BaseURL_prio4"];
                }
                return _API2BaseURL_Prio4;
            }
        }

        /// <summary>
        /// The field is nullable so that a false value can still be cached: HasValue, not the value
        /// itself, marks the setting as loaded.
        /// </summary>
        private static bool? _IsPriorityPollingEnabled;
        public static bool IsPriorityPollingEnabled
        {
            get
            {
                if (!_IsPriorityPollingEnabled.HasValue)
                {
                    // Convert.ToBoolean returns false for a missing key (null) and throws
                    // FormatException for any text other than true or false in any case.
                    _IsPriorityPollingEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings["isPriorityPollingEnabled"]);
                }
                // After the load above the field always holds a value, so this returns the parsed
                // setting.
                return _IsPriorityPollingEnabled == null ? false:_IsPriorityPollingEnabled.Value;
            }
        }
        private static string _GetFileSlotAPIPath;
        /// <summary>
        /// The configuration key names differ from the property names: getFileSlotPath here and
        /// updateParsedResultsPath below.
        /// </summary>
        public static string GetFileSlotAPIPath
        {
            get
            {
                if (string.IsNullOrEmpty(_GetFileSlotAPIPath))
                {
                    // Load the settings in.
                    _GetFileSlotAPIPath = ConfigurationManager.AppSettings["getFileSlotPath"];
                }
                return _GetFileSlotAPIPath;
            }
        }
        private static string _UpdateParsedResultsAPIPath;
        public static string UpdateParsedResultsAPIPath
        {
            get
            {
                if (string.IsNullOrEmpty(_UpdateParsedResultsAPIPath))
                {
                    // Load the settings in.
                    _UpdateParsedResultsAPIPath = ConfigurationManager.AppSettings["updateParsedResultsPath"];
                }
                return _UpdateParsedResultsAPIPath;
            }
        }

        private static string _LocalFilePath;
        /// <summary>
        /// localFilePath is returned unchecked; there is no existence or format test here.
        /// </summary>
        public static string LocalFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_LocalFilePath))
                {
                    // Load the settings in.
                    _LocalFilePath = ConfigurationManager.AppSettings["localFilePath"];
                }
                return _LocalFilePath;
            }
        }

        private static string _searchablePDFAddWatermark;
        /// <summary>
        /// The three searchable-PDF settings use the keys searchablePDFAddWatermark,
        /// searchablePDFBaseUrl and searchablePDFSaveLocation. Note the spelling Url in the base
        /// setting's key.
        /// </summary>
        public static string SearchablePDFAddWatermark
        {
            get
            {
                if (string.IsNullOrEmpty(_searchablePDFAddWatermark))
                {
                    // Load the settings in.
                    _searchablePDFAddWatermark = ConfigurationManager.AppSettings["searchablePDFAddWatermark"];
                }
                return _searchablePDFAddWatermark;
            }
        }

        private static string _searchablePDFBaseURL;
        public static string SearchablePDFBaseURL
        {
            get
            {
                if (string.IsNullOrEmpty(_searchablePDFBaseURL))
                {
                    // Load the settings in.
                    _searchablePDFBaseURL = ConfigurationManager.AppSettings["searchablePDFBaseUrl"];
                }
                return _searchablePDFBaseURL;
            }
        }


        private static string _searchablePDFSaveLocation;
        public static string SearchablePDFSaveLocation
        {
            get
            {
                if (string.IsNullOrEmpty(_searchablePDFSaveLocation))
                {
                    // Load the settings in.
                    _searchablePDFSaveLocation = ConfigurationManager.AppSettings["searchablePDFSaveLocation"];
                }
                return _searchablePDFSaveLocation;
            }
        }

        private static int _maxImagePartSize;
        public static int MaxImagePartSize
        {
            get
            {
                // The value is MaxImageSize minus MaxOverlapSize; for example 4000 - 500 = 3500,
                // so OCRParser offsets slice i by i * 3500. Zero means not yet computed, so a
                // result of 0 is recomputed on every access.
                if (_maxImagePartSize == 0)
                {
                    // Load the settings in.
                    _maxImagePartSize = Settings.MaxImageSize - Settings.MaxOverlapSize;
                }
                return _maxImagePartSize;
            }
        }


        private static int _maxOverlapSize;
        public static int MaxOverlapSize
        {
            get
            {
                // Convert.ToInt32 turns a missing key into 0, which leaves the cache unset so the
                // key is read again next time. Non-numeric text throws FormatException.
                if (_maxOverlapSize == 0)
                {
                    // Load the settings in.
                    _maxOverlapSize = Convert.ToInt32(ConfigurationManager.AppSettings["maxOverlapSize"]);
                }
                return _maxOverlapSize;
            }
        }


        private static int _maxImageSize;
        public static int MaxImageSize
        {
            get
            {
                // maxImageSize follows the same zero-means-unloaded rule and also feeds
                // MaxImagePartSize.
                if (_maxImageSize == 0)
                {
                    // Load the settings in.
                    _maxImageSize = Convert.ToInt32(ConfigurationManager.AppSettings["maxImageSize"]);
                }
                return _maxImageSize;
            }
        }

        private static int _maxImageSizeToAllow;
        public static int MaxImageSizeToAllow
        {
            get
            {
                // maxImageSizeToAllow follows the same rule but does not take part in the
                // MaxImagePartSize calculation.
                if (_maxImageSizeToAllow == 0)
                {
                    // Load the settings in.
                    _maxImageSizeToAllow = Convert.ToInt32(ConfigurationManager.AppSettings["maxImageSizeToAllow"]);
                }
                return _maxImageSizeToAllow;
            }
        }

        
        private static bool? _isRemoveTransformedFile;
        public static bool IsRemoveTransformedFile
        {
            get
            {
                // This uses the same nullable caching as IsPriorityPollingEnabled.
                if (!_isRemoveTransformedFile.HasValue)
                {
                    _isRemoveTransformedFile = Convert.ToBoolean(ConfigurationManager.AppSettings["isRemoveTransformedFile"]);
                }
                // A missing key yields false here, because Convert.ToBoolean(null) gives false and
                // HasValue is then set.
                return _isRemoveTransformedFile!=null? _isRemoveTransformedFile.Value:true;
            }
        }

        #endregion Properties
    }
}
