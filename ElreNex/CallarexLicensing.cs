/*
 * Decides whether a product is licensed for an Opera installation by combining a cached,
 * HMAC-signed activation token with an online check. CheckLicence reads the licence from the
 * system file, checks the cached token for the product, and calls the web service only when that
 * token is not fully valid; a positive answer writes a fresh token. Tokens are kept as a JSON
 * list, either in an XML file under common application data (fromWcf true) or in the application
 * settings. Reads and writes must use the same fromWcf value so they hit the same store.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ElreNex
{
    public static class CallarexLicensing
    {
        const string _callarexSettingsFile = "CallarexSettings.xml";
        const string _opera3Platform = "PO3E";
        const string _operaIIPlatform = "PO2E";
        const string _alg = "HmacSHA256";
        /// <summary>
        /// Works with _refreshDays on the token's age in whole days from DecodeToken: 0 to 23 days
        /// is TokenValid, 24 to 30 is TokenRefresh (accepted but rechecked online), 31 or more is
        /// TokenExpired.
        /// </summary>
        const int _expirationDays = 30;
        const int _refreshDays = 7;
        /// <summary>
        /// Serves as both the HMAC key and part of the hashed text in GetHashedPassword, so
        /// changing it makes every stored token fail its signature comparison and forces a
        /// web-service check.
        /// </summary>
        const string _salt = "SALT_PLACEHOLDER";

        public enum LicenceStatus
        {
            LicenceValid,
            ClientNotInstalled,
            LicenceInvalid,
            Unknown,
            WebServiceError
        }

        /// <summary>
        /// CheckLicence treats TokenExpired and TokenInvalid alike; TokenRefresh is a signed,
        /// matching token in the last days before expiry.
        /// </summary>
        enum TokenState
        {
            TokenValid,
            TokenExpired,
            TokenInvalid,
            TokenRefresh
        }

        /// <summary>
        /// A TokenValid cache hit returns at once without any network call. Any other token state
        /// goes to the web service. A yes there gives LicenceValid and a renewed token. A no with
        /// an empty LastError is an answer and gives LicenceInvalid. A no with an error gives
        /// LicenceValid only for a TokenRefresh token, otherwise WebServiceError.
        /// </summary>
        public static LicenceStatus CheckLicence(string productCode, OperaConnection opera, bool fromWcf)
        {
            if (opera == null) opera = new OperaConnection();
            LicenceStatus licenceStatus = LicenceStatus.LicenceValid;
            string operaLicence = ReadOperaLicence(opera.SystemPath);
            // A blank licence returns ClientNotInstalled without reading tokens or calling the
            // service.
            if (string.IsNullOrWhiteSpace(operaLicence))
            {
                licenceStatus = LicenceStatus.ClientNotInstalled;
            }
            else
            {
                TokenState tokenState = CheckCachedActivation(operaLicence, productCode, fromWcf);
                if (tokenState == TokenState.TokenValid)
                {
                    licenceStatus = LicenceStatus.LicenceValid;
                }
                else
                {
                    WebServiceClient webServiceClient = new WebServiceClient();
                    string dealerId = ReadDealerId(opera.SystemPath);
                    bool isOpera3 = IsOpera3(opera.SystemPath);
                    // The platform code sent depends on IsOpera3: _opera3Platform when it is true,
                    // otherwise _operaIIPlatform.
                    bool productActivated = webServiceClient.IsProductSupported(productCode, operaLicence, dealerId, isOpera3 ? _opera3Platform : _operaIIPlatform);
                    if (productActivated)
                    {
                        licenceStatus = LicenceStatus.LicenceValid;
                        // Stamps a new token with the current time, so later calls can succeed
                        // from the cache without the web service.
                        UpdateToken(productCode, operaLicence, fromWcf);
                    }
                    else if (string.IsNullOrWhiteSpace(webServiceClient.LastError))
                    {
                        licenceStatus = LicenceStatus.LicenceInvalid;
                    }
                    else if (tokenState == TokenState.TokenRefresh)
                    {
                        // The service failed, but the cached token is still within its 30 days, so
                        // the licence stays usable. An expired or invalid token in the same
                        // situation becomes WebServiceError.
                        licenceStatus = LicenceStatus.LicenceValid;
                    }
                    else
                    {
                        licenceStatus = LicenceStatus.WebServiceError;
                    }
                }
            }
            return licenceStatus;
        }

        /// <summary>
        /// Checks the product code "BESPOKE" with a new OperaConnection and the settings-based
        /// token store.
        /// </summary>
        public static LicenceStatus CheckLicence()
        {
            return CheckLicence("BESPOKE", null, false);
        }

        public static LicenceStatus CheckLicence(string productCode)
        {
            return CheckLicence(productCode, null, false);
        }

        public static LicenceStatus CheckLicence(string productCode, OperaConnection opera)
        {
            return CheckLicence(productCode, opera, false);
        }

        public static LicenceStatus CheckLicence(string productCode, bool fromWcf)
        {
            return CheckLicence(productCode, null, fromWcf);
        }

        /// <summary>
        /// Three decoded characters starting at offset 5 of opera.sys.
        /// </summary>
        public static string ReadDealerId(string systemPath)
        {
            return ReadSys(systemPath, 5, 3);
        }

        /// <summary>
        /// Five decoded characters from the start of opera.sys; CheckLicence needs this value both
        /// to detect an installed client and to bind tokens to it.
        /// </summary>
        public static string ReadOperaLicence(string systemPath)
        {
            return ReadSys(systemPath, 0, 5);
        }

        public static bool IsOpera3(string systemPath)
        {
            // Any decoded character other than "1" counts as not Opera 3.
            return ReadSys(systemPath, 394, 1) == "1";
        }

        /// <summary>
        /// One element of the JSON token list: ProductCode is the lookup key, AuthToken the Base64
        /// string from GenerateToken.
        /// </summary>
        class ProductAuthToken
        {
            public string ProductCode;
            public string AuthToken;
        }

        /// <summary>
        /// Returns TokenInvalid when the list is null or no entry has exactly this product code
        /// (ordinal, case-sensitive comparison). Otherwise only the first matching entry is
        /// decoded.
        /// </summary>
        static TokenState CheckCachedActivation(string operaLicence, string productCode, bool fromWcf)
        {
            var tokenState = TokenState.TokenInvalid;
            var authTokenList = ReadAuthTokens(fromWcf);
            if (authTokenList != null)
            {
                var productAuthToken = authTokenList.Find(a => a.ProductCode == productCode);
                if (productAuthToken != null)
                {
                    tokenState = DecodeToken(productAuthToken.AuthToken, operaLicence, productCode);
                }
            }
            return tokenState;
        }

        static List<ProductAuthToken> ReadAuthTokens(bool fromWcf)
        {
            var authTokenList = new List<ProductAuthToken>();
            var json = string.Empty;
            if (fromWcf)
            {
                var file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Callarex\" + _callarexSettingsFile;
                if (File.Exists(file))
                {
                    using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                        // With a null resolver the reader does not fetch external DTDs or entities
                        // that the file refers to.
                        xmlReaderSettings.XmlResolver = null;
                        using (XmlReader xmlReader = XmlReader.Create(fileStream, xmlReaderSettings))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(CallarexSettings));
                            try
                            {
                                var settings = (CallarexSettings)serializer.Deserialize(xmlReader);
                                json = settings.AuthTokens;
                            }
                            catch (InvalidOperationException)
                            {
                                // A file that does not deserialise as CallarexSettings gives an
                                // empty list, so every product then goes to the web service.
                                json = string.Empty;
                            }
                        }
                    }
                }
            }
            else
            {
                // Runs the settings Upgrade once, then clears UpgradeRequired and saves so later
                // reads skip it.
                if (Properties.Settings.Default.UpgradeRequired)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.UpgradeRequired = false;
                    Properties.Settings.Default.Save();
                }
                json = Properties.Settings.Default.AuthTokens;
            }
            if (!string.IsNullOrWhiteSpace(json))
            {
                // An empty or whitespace store leaves the empty list created above.
                authTokenList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ProductAuthToken>>(json);
            }
            return authTokenList;
        }

        /// <summary>
        /// Throws ArgumentException on a blank path before touching the file.
        /// </summary>
        static string ReadSys(string systemPath, int start, int length)
        {
            string result = string.Empty;
            if (string.IsNullOrWhiteSpace(systemPath))
            {
                throw new ArgumentException(new ResourceManager(typeof(Properties.Resources)).GetStringInvariant("CannotBeBlank", "Opera System Path"));
            }
            using (StreamReader reader = new StreamReader(Path.Combine(systemPath, "opera.sys"), Encoding.UTF7))
            {
                char[] c = new char[length];
                // Seeking the base stream before the first Read means the reader holds no buffered
                // data, so decoding starts at byte offset start.
                reader.BaseStream.Seek(start, SeekOrigin.Begin);
                // If the file ends early, unfilled slots stay '\0' and become (char)256 below, so
                // the result always has length characters.
                reader.Read(c, 0, length);
                StringBuilder builder = new StringBuilder();
                foreach (char ch in c)
                {
                    // Each character is mapped to 256 minus its value. For example, a stored 207
                    // gives 49, the "1" that IsOpera3 tests for, and a stored 224 gives 32, a
                    // space, which counts as blank in CheckLicence.
                    builder.Append((char)(256 - ch));
                }
                result = builder.ToString();
            }
            return result;
        }

        /// <summary>
        /// Serialises the whole list and replaces what is stored. With fromWcf, File.Create
        /// truncates and rewrites the XML file; otherwise the settings are saved.
        /// </summary>
        static void StoreAuthTokens(List<ProductAuthToken> authTokenList, bool fromWcf)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(authTokenList);
            if (fromWcf)
            {
                var callarexSettings = new CallarexSettings()
                {
                    AuthTokens = json
                };
                var serializer = new XmlSerializer(typeof(CallarexSettings));
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Callarex";
                if (!Directory.Exists(folder))
                {
                    // The folder must exist first because File.Create throws when the directory is
                    // missing.
                    Directory.CreateDirectory(folder);
                }
                var file = File.Create($@"{folder}\{_callarexSettingsFile}");
                serializer.Serialize(file, callarexSettings);
                file.Close();
            }
            else
            {
                Properties.Settings.Default.AuthTokens = json;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Replaces this product's token or appends a new entry, keeps other products' entries,
        /// then writes the whole list back.
        /// </summary>
        static void UpdateToken(string productCode, string operaLicence, bool fromWcf)
        {
            var authTokenList = ReadAuthTokens(fromWcf);
            var update = true;
            var newAuthToken = GenerateToken(operaLicence, productCode, DateTime.Now);
            var productAuthToken = authTokenList.Find(a => a.ProductCode == productCode);
            if (productAuthToken == null)
            {
                authTokenList.Add(new ProductAuthToken()
                {
                    ProductCode = productCode,
                    AuthToken = newAuthToken
                });
            }
            else
            {
                productAuthToken.AuthToken = newAuthToken;
            }
            if (update)
            {
                StoreAuthTokens(authTokenList, fromWcf);
            }
        }

        static TokenState DecodeToken(string token, string expectedOperaLicence, string productCode)
        {
            var tokenState = TokenState.TokenInvalid;
            // Base64 text must have a length divisible by 4. The decoded text splits into
            // signature, licence and ticks; Base64 contains no ':', so the signature stays one
            // section.
            if (token.Length % 4 == 0)
            {
                var plainTextSections = Encoding.UTF8.GetString(Convert.FromBase64String(token)).Split(':');
                if (plainTextSections.Length == 3)
                {
                    var operaLicence = plainTextSections[1];
                    // The ticks section is parsed as an invariant long, so a non-numeric value
                    // throws and the exception leaves CheckLicence.
                    var dateTime = new DateTime(long.Parse(plainTextSections[2], CultureInfo.InvariantCulture));
                    // Worked example: 25 days passes the expiry test, and 25 + 7 = 32 > 30 gives
                    // TokenRefresh. 10 days gives TokenValid. 31 days gives TokenExpired before
                    // the licence or signature is compared.
                    var days = (DateTime.UtcNow - dateTime).Days;
                    if (days > _expirationDays)
                    {
                        tokenState = TokenState.TokenExpired;
                    }
                    else if (operaLicence == expectedOperaLicence)
                    {
                        // The product code is not stored in the token, so only a signature made
                        // for this same product, licence and timestamp reproduces the exact
                        // string.
                        var generatedToken = GenerateToken(operaLicence, productCode, dateTime);
                        if (token == generatedToken)
                        {
                            if ((days + _refreshDays) > _expirationDays)
                            {
                                tokenState = TokenState.TokenRefresh;
                            }
                            else
                            {
                                tokenState = TokenState.TokenValid;
                            }
                        }
                    }
                }
            }
            return tokenState;
        }

        /// <summary>
        /// HMAC-SHA256 over "licence:product:ticks", keyed by the product-derived key. The result
        /// is Base64 of "signature:licence:ticks".
        /// </summary>
        static string GenerateToken(string operaLicence, string productCode, DateTime dateTime)
        {
            var plainText = string.Join(":", new string[] { operaLicence, productCode, dateTime.Ticks.ToString(CultureInfo.InvariantCulture) });
            var sig = string.Empty;
            var token = string.Empty;
            using (HMAC hmac = HMAC.Create(_alg))
            {
                hmac.Key = Encoding.UTF8.GetBytes(GetHashedPassword(productCode));
                hmac.ComputeHash(Encoding.UTF8.GetBytes(plainText));
                sig = Convert.ToBase64String(hmac.Hash);
                token = string.Join(":", new string[] { operaLicence, dateTime.Ticks.ToString(CultureInfo.InvariantCulture) });
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join(":", new string[] { sig, token })));
        }

        /// <summary>
        /// Derives a per-product key that is the same on every call: an HMAC of "password:salt"
        /// keyed by the salt, returned as Base64 text whose UTF-8 bytes become the key in
        /// GenerateToken.
        /// </summary>
        static string GetHashedPassword(string password)
        {
            var plainText = string.Join(":", new string[] { password, _salt });
            using (HMAC hmac = HMAC.Create(_alg))
            {
                hmac.Key = Encoding.UTF8.GetBytes(_salt);
                hmac.ComputeHash(Encoding.UTF8.GetBytes(plainText));
                return Convert.ToBase64String(hmac.Hash);
            }
        }
    }
}
