/*
 * Assembles a JSON transaction from the parsed input file and the case information and posts it to
 * a DataCollector service over HTTP. The request is sent only when the required fields for the
 * chosen mode are present, a port is found in the input file or the registry, and at least one
 * file qualifies. Referral sharing mode attaches the referral data and keeps only DICOM files;
 * otherwise a partner transfer block is built and all files are sent. Each failure ends in a log
 * entry rather than an exception.
 */
using ClickAndShareWebView.Interface;
using ClickAndShareWebView.Model;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using setting = ClickAndShareWebView.setting;
using ClickAndShareWebView.Enum;

namespace ClickAndShareWebView.Helper
{
public static class DataCollectorHelper
    {
        /// <summary>
        /// Host used when the input file leaves datacollector_host empty.
        /// </summary>
        private const string kDataCollectorHost = "localhost";
        /// <summary>
        /// Type label for files ending in .dcm; every other file is labelled "public".
        /// </summary>
        private const string kDcm = "dcm";

        public static async Task SendDataAsync(ILogger<MainWindow> logger, IInputArgFile inputArgFile, CaseInformation caseInfo, setting.AppSettings settings)
        {
            try
            {
                // Outside referral sharing, a patient id, a case id and a partner code are all
                // needed.
                bool isInputPatientNotEmpty = !string.IsNullOrEmpty(inputArgFile?.Patient?.Id) && !string.IsNullOrEmpty(caseInfo.CaseId)
                    && !string.IsNullOrEmpty(caseInfo.PartnerCode);
                // Referral mode needs a sender email, both tokens and at least one referral; the
                // Count comparison is false when Referrals is null. A null caseInfo throws within
                // these two checks and ends in the outer catch.
                bool isReferralSharingInputValid = !string.IsNullOrEmpty(caseInfo.ReferralSharing?.SenderEmail)
                    && !string.IsNullOrEmpty(caseInfo.ReferralSharing?.UserAccessToken)
                    && !string.IsNullOrEmpty(caseInfo.ReferralSharing?.UserRefreshToken)
                    && caseInfo.ReferralSharing?.Referrals?.Count > 0;

                // In both modes, Data must hold at least one entry and Patient must be set.
                if (inputArgFile == null || inputArgFile.Data == null || inputArgFile.Data.Length == 0 || inputArgFile.Patient == null
                    || (!caseInfo.IsReferralSharing && !isInputPatientNotEmpty) || (caseInfo.IsReferralSharing && !isReferralSharingInputValid))
                {
                    logger.LogError("Missing information to send data to DataCollector.");
                    return;
                }

                // Nothing is specified inside inputArgFile -> set default values
                string dataCollectorHost = inputArgFile.DatacollectorHost;
                if (string.IsNullOrEmpty(dataCollectorHost))
                {
                    dataCollectorHost = kDataCollectorHost;
                }

                string dataCollectorPort = inputArgFile.DatacollectorPort;
                // Port is not specified -> try to get it from registry key
                if (string.IsNullOrEmpty(dataCollectorPort))
                {
                    // Reads the value named by DataCollectorPortKey under the local-machine key
                    // RegistryKeyPath\DataCollectorKey. The empty default means a missing key or a
                    // read error leaves the port empty, which stops the send below.
                    dataCollectorPort = RegistryKeyHelper.GetFromRegistryKey($@"{settings?.RegistryKeyPath}\{settings?.DataCollectorKey}", settings?.DataCollectorPortKey, "");
                }
                if (string.IsNullOrEmpty(dataCollectorPort))
                {
                    logger.LogError("Failed to get port for DataCollector (either from input file or from registry key)");
                    return;
                }

                List<DataCollectorFile> collectorFiles = new List<DataCollectorFile>();
                foreach (InputFile inputFile in inputArgFile.Data)
                {
                    foreach (string file in inputFile.Files)
                    {
                        // File type sent to DataCollector: only accept "dcm" or "public" files (i.e. CBCT file and ScanData file)
                        string fileType = file.Substring(file.Length - 4, 4).Equals(".dcm", StringComparison.OrdinalIgnoreCase) ? kDcm : "public";
                        // In referral sharing mode non-DICOM files are skipped, which can leave
                        // the list empty.
                        if (!caseInfo.IsReferralSharing || fileType.Equals(kDcm))
                        {
                            collectorFiles.Add(new DataCollectorFile()
                            {
                                Value = file,
                                Type = fileType,
                                DeleteOnFinish = inputFile.Metadata.DeleteOnFinish ? "1" : "0"
                            });
                        }
                    }
                }
                if (collectorFiles.Count == 0)
                {
                    logger.LogError("There is no files to send to DataCollector.");
                    return;
                }

                var transaction = new Transaction()
                {
                    CaseId = caseInfo.CaseId,
                    DataList = new DataList()
                    {
                        Files = collectorFiles
                    }
                };

                // Sex is converted to a code, for example "male" to "2"; anything unrecognised,
                // including null, gives "3".
                var patient = new DataCollectorPatient()
                {
                    Id = inputArgFile.Patient.Id,
                    FirstName = inputArgFile.Patient.FirstName,
                    LastName = inputArgFile.Patient.LastName,
                    BirthDate = inputArgFile.Patient.Birthdate,
                    Gender = GenderExtension.ConvertGenderFromInputFileSex(inputArgFile.Patient.Sex),
                };

                var requestBody = new DataCollectorRequest()
                {
                    Transaction = transaction,
                    Patient = patient,
                };

                // The request carries exactly one of ReferralSharing or PartnerTransfer, chosen by
                // IsReferralSharing.
                if (caseInfo.IsReferralSharing)
                {
                    requestBody.ReferralSharing = caseInfo.ReferralSharing;
                }
                else
                {
                    var partnerTransfer = new PartnerTransfer()
                    {
                        Partner = caseInfo.PartnerCode,
                        OtherData = new OtherData()
                        {
                            Service = caseInfo.ServiceName,
                            LicenseKey = inputArgFile.LicenseKey,
                            UserOid = caseInfo.UserOid
                        }
                    };
                    requestBody.PartnerTransfer = partnerTransfer;
                }

                // Property names are camel-cased where the model types don't set them explicitly,
                // so CaseId becomes caseId.
                var settingsData = new JsonSerializerSettings()
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };

                // Serialize Json object to Json string
                string jsonBody = JsonConvert.SerializeObject(requestBody, settingsData);

                // Create content which will be sent to DataCollector (recipient of sharing or CloudReferralService)
                HttpContent content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

                using (var httpClient = new HttpClient() { BaseAddress = new Uri($"http://{dataCollectorHost}:{dataCollectorPort}/") })
                {
                    var res = await httpClient.PostAsync("command/DoTransaction", content);
                    // Throws an exception if the IsSuccessStatusCode property for the HTTP response is false
                    res.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and nothing is rethrown, so the returned
                // task completes normally whether or not the send worked.
                logger.LogError("Failed to call DataCollector: {exception}", ex.Message);
            }
        }
    }
}
