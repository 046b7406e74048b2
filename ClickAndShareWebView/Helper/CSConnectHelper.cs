/*
 * Builds an XML request describing a patient, a scan case, a lab and a token, then hands the
 * file's path to an external plugin executable and reports that plugin's exit code. CreateXml must
 * run first, because CallProcess passes the file it wrote as the plugin's only argument.
 * CallProcess deletes the file once the process has exited. Both methods log through the supplied
 * logger, and CallProcess turns launch failures into the code -4 instead of throwing.
 */
using ClickAndShareWebView.Interface;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace ClickAndShareWebView.Helper
{
    public static class CSConnectHelper
    {
        /// <summary>
        /// Writes one root element whose sections come in a fixed order: patient, dicomInfo,
        /// laboratory, recipient, token. Each value sits in a parameter element as a key/value
        /// attribute pair. Every object argument is read through null-conditional access, so a null
        /// patient, mesh or laboratory leaves those values null instead of throwing. Exceptions
        /// from creating or writing the file are not caught here and reach the caller.
        /// </summary>
        public static void CreateXml(string xmlFilePath, IPatientInput patient, IInputFile mesh, ILab laboratory, string token, ILogger<MainWindow> logger)
        {
            using (XmlWriter writer = XmlWriter.Create(xmlFilePath))
            {
                writer.WriteStartElement("trophy");
                writer.WriteAttributeString("type", "CSC_request");
                writer.WriteAttributeString("version", "1.0");

                writer.WriteStartElement("patient");

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "pt_id");
                writer.WriteAttributeString("value", patient?.Id);
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "pt_last_name");
                writer.WriteAttributeString("value", patient?.LastName);
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "pt_first_name");
                writer.WriteAttributeString("value", patient?.FirstName);
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "pt_birthdate");
                writer.WriteAttributeString("value", patient?.Birthdate);
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "pt_sex");
                // Sex is written as received; unlike the DataCollector path, no conversion to a
                // gender code happens here.
                writer.WriteAttributeString("value", patient?.Sex);
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteStartElement("dicomInfo");

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "case_uid");
                // Uses the first entry of Files as the case uid, so a non-null Files array needs
                // at least one element or the indexer throws.
                writer.WriteAttributeString("value", mesh?.Files?[0]);
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "case_date");
                writer.WriteAttributeString("value", mesh?.Metadata?.CaseDate);
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "case_type");
                writer.WriteAttributeString("value", mesh?.Metadata?.CaseType);
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "scan_mode");
                writer.WriteAttributeString("value", mesh?.Metadata?.ScanMode);
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "scan_object");
                writer.WriteAttributeString("value", mesh?.Metadata?.ScanObject);
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteStartElement("laboratory");

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "value");
                // The lab's pk goes under the key "value" in the laboratory section, while its
                // name is written separately under recipient.
                writer.WriteAttributeString("value", laboratory?.pk);
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteStartElement("recipient");

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "name");
                writer.WriteAttributeString("value", laboratory?.name);
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteStartElement("token");

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("key", "value");
                writer.WriteAttributeString("value", token);
                writer.WriteEndElement();

                writer.WriteEndElement();

                // Closes the trophy root; each WriteStartElement above is matched by one
                // WriteEndElement, and dropping one would nest the later sections inside the wrong
                // parent.
                writer.WriteEndElement();
                writer.Flush();

                logger.LogInformation("XML file created!");
                writer.Close();
            }
        }

        /// <summary>
        /// Runs the executable at csConnectPluginExePath with the XML path as its single argument
        /// and blocks until it exits, with no time limit. Returns the plugin's exit code, or -4
        /// when no process is obtained or any exception occurs while starting or waiting.
        /// </summary>
        public static int? CallProcess(string xmlFilePath, string csConnectPluginExePath, ILogger<MainWindow> logger)
        {
            try
            {
                ProcessStartInfo processStartInfo = new(csConnectPluginExePath);
                    
                // The path is passed as one argument, even when it contains spaces.
                processStartInfo.ArgumentList.Add(xmlFilePath);
                // prod hide window
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                // When Process.Start returns null, WaitForExit is skipped and the else branch
                // returns -4.
                using (Process? exeProcess = Process.Start(processStartInfo)) {
                    logger.LogInformation("CSConnect plugin process starting!");
                    exeProcess?.WaitForExit();

                    // After WaitForExit, HasExited is true, so the else branch is reached only
                    // when exeProcess is null.
                    if (exeProcess != null && exeProcess.HasExited)
                    {
                        logger.LogInformation("CSConnect plugin process finish with ExistCode={code}", exeProcess.ExitCode);
                        try
                        {
                            // The XML is deleted only after the process has exited; a failed
                            // delete is logged and the exit code is still returned. On the -4
                            // paths the file stays on disk.
                            File.Delete(xmlFilePath);
                        }
                        catch (Exception e)
                        {
                            logger.LogError(e.Message);
                        }
                        return exeProcess?.ExitCode;
                    }
                    else
                    {
                        logger.LogInformation("CSConnect plugin process not finish!");
                        return -4;
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError("{exception}", e.ToString());
                return -4;
            }
        }
    }
}
